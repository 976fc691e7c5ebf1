/*
 * Drives a running adapter through its command file and its link checks with robots logged in over
 * UDP: dumping and closing one robot, closing silent robots while marking a silent server side,
 * and the mirror and extra wifi copies switched on in the config.
 */
using System.Net.Sockets;
using System.Text;
using Xunit;

[Collection("program")]
public class OperatorTests : IDisposable
{
    private readonly ProgramHost m_host;
    /// <summary>
    /// Bound to UDP 60000, where Wire.Login waits for the login echo; Dispose frees the port for
    /// the next test's instance.
    /// </summary>
    private readonly UdpClient m_port60000 = Wire.Udp(60000);

    public OperatorTests(ProgramHost host)
    {
        m_host = host;
    }

    public void Dispose()
    {
        m_port60000.Dispose();
    }

    private void Login(UdpClient robot, uint identifier, byte robotId)
    {
        Wire.Login(robot, m_port60000, identifier, robotId);
    }

    [Fact]
    public void CommandFileDumpsAndClosesOneRobot()
    {
        m_host.Start();
        using var robot = Wire.Udp();
        Login(robot, 7001, 3);
        string dump = Path.Combine(m_host.AppDir, "dump_info.txt");

        m_host.Command("dump_one 3");
        Assert.True(ProgramHost.WaitFor(() => File.Exists(dump), 2000));
        var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(dump));
        Assert.Equal(3, (int)json["m_data"]["m_s0_id"]);
        Assert.Equal(7001, (long)json["m_data"]["m_uid"]);

        // Neither close_one with no id nor close_one 9, an id no robot holds, may close anything:
        // after 1.5 s the server has seen no close and the status still counts one robot.
        m_host.Command("close_one");
        m_host.Command("close_one 9");
        Thread.Sleep(1500);
        Assert.Equal(0, m_host.PelsaCount("close"));
        Assert.Contains("S0Robot[1]", m_host.LastStatus);

        m_host.Command("close_one 3");
        Assert.True(ProgramHost.WaitFor(() => m_host.PelsaCount("close") == 1, 3000));
        Assert.True(m_host.WaitForStatus("S0Robot[0]"));
    }

    [Fact]
    public void LinkCheckClosesSilentRobotsAndMarksSilentServers()
    {
        m_host.Start();
        using var silent = Wire.Udp();
        Login(silent, 7001, 3);
        using var talking = Wire.Udp();
        Login(talking, 7004, 4);

        // Acks reach only the adapter: robot 4's side stays live while its server side is silent.
        string marker = Path.Combine(m_host.AppDir, @"c:\rmdata\AdapterNeedReset.txt");
        // Robot 4 sends a pack_type 1 frame each second until the marker appears, for at most 48
        // rounds; robot 3 sends nothing after its login.
        for (ushort seq = 2; seq < 50 && !File.Exists(marker); seq++)
        {
            Wire.Send(talking, Wire.V1(Wire.LoginCmd, new byte[] { 0, 0 }, seq, 4, packType: 1), 62101);
            Thread.Sleep(1000);
        }

        Assert.True(File.Exists(marker));
        Assert.StartsWith("4*", File.ReadAllText(marker));
        Assert.Contains("[Adapter_Reset_Info] m_uid: 7004", m_host.Log);
        Assert.Contains("[Translator] Release S0RobotTranslator uid:7001 s0id:3", m_host.Log);
        Assert.DoesNotContain("uid:7004 s0id:4", m_host.Log);
    }

    [Fact]
    public void MirrorAndSecondWifiCopyFollowTheConfig()
    {
        m_host.Start(mirror: true, wifiExtra: true);
        using var mirror = Wire.Udp(61234);
        using var robot = Wire.Udp();
        var frame = Wire.V1(Wire.LoginCmd, Wire.Id(7001), 1, 3);
        Wire.Send(robot, frame, 62101);

        var copy = Wire.Receive(mirror);
        Assert.NotNull(copy);
        Assert.Equal(1, copy[0]);
        // The mirror copy has 1 in byte 0, the robot's address text in bytes 1-40, its port
        // big-endian in bytes 41-42, and the original frame from byte 64 on.
        Assert.Contains("127.0.0.1", Encoding.UTF8.GetString(copy, 1, 40));
        Assert.Equal(((System.Net.IPEndPoint)robot.Client.LocalEndPoint).Port, copy[41] << 8 | copy[42]);
        Assert.Equal(frame, copy.Skip(64));

        var atPort60000 = Wire.Receive(m_port60000);
        Assert.NotNull(atPort60000);
        // With the extra wifi copy on, the datagram sent to port 60000 also reaches the robot's
        // own socket.
        Assert.Equal(atPort60000, Wire.Receive(robot));
    }
}
