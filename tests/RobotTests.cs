/*
 * Runs the adapter as a process and plays robots: UDP logins on port 62101 with echoes to port
 * 60000, a second link on 62102 for the same robot, duplicate and foreign-robot filtering, acks
 * and resends, dropped broken frames, one server link per new robot, and a robot over TCP on
 * 15861.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

[Collection("program")]
public class RobotTests : IDisposable
{
    private readonly ProgramHost m_host;
    private readonly UdpClient m_port60000 = Wire.Udp(60000);

    public RobotTests(ProgramHost host)
    {
        m_host = host;
        // Start restarts the adapter and clears PelsaLines, so each PelsaCount below counts from
        // this test's start.
        m_host.Start();
    }

    public void Dispose()
    {
        m_port60000.Dispose();
    }

    private byte[] Login(UdpClient robot, uint identifier, byte robotId, ushort seq = 1)
    {
        return Wire.Login(robot, m_port60000, identifier, robotId, seq);
    }

    [Fact]
    public void RobotOverUdpReachesTheServerAndGetsItsFramesBack()
    {
        using var wifi = Wire.Udp();
        var echo = Login(wifi, 7001, 3);

        // The body that the server logs is 01 00 followed by 59 1B 00 00, which is 7001
        // little-endian.
        Assert.Equal(1, m_host.PelsaCount("protoID=9053 dataLen=6 body=0100591B0000"));
        Assert.True(Wire.ValidV1(echo));
        // Byte 2 is the high byte of datalen | version << 12, so version 1 shows as 0x10 in its
        // top nibble.
        Assert.Equal(0x10, echo[2] & 0xF0);
        Assert.Equal(Wire.LoginCmd, BitConverter.ToUInt16(echo, 16));
        Assert.Equal(new byte[] { 1, 3 }, echo.Skip(8).Take(2));
        Assert.Equal(Wire.Id(7001), Wire.Body(echo));

        // The second link of the same robot joins its translator; replies go to both links.
        using var video = Wire.Udp();
        Wire.Send(video, Wire.V3(Wire.HeartBeatCmd, Wire.Id(7001), 2), 62102);
        var onVideo = Wire.Receive(video);
        Assert.NotNull(onVideo);
        // A V3 frame was sent, yet the reply is read at offset 16, where a V1 frame holds its
        // protoid.
        Assert.Equal(Wire.HeartBeatCmd, BitConverter.ToUInt16(onVideo, 16));
        Assert.NotNull(Wire.Receive(m_port60000));
        Assert.True(m_host.WaitForStatus("Translator count 1 : S0Robot[1]"));
        Assert.Equal(1, m_host.PelsaCount("open"));

        // The copy that arrives on the second link reaches the server once.
        int heartbeats = m_host.PelsaCount("body=0200591B0000");
        var frame = Wire.V1(Wire.HeartBeatCmd, Wire.Id(7001), 3);
        Wire.Send(wifi, frame, 62101);
        // The same frame, with seqnum 3, goes out on both links; the count must rise by one and
        // stay there after another 500 ms.
        Wire.Send(video, frame, 62102);
        Assert.True(ProgramHost.WaitFor(() => m_host.PelsaCount("body=0200591B0000") == heartbeats + 1, 3000));
        Thread.Sleep(500);
        Assert.Equal(heartbeats + 1, m_host.PelsaCount("body=0200591B0000"));

        // Robot 4 on robot 3's link is dropped.
        Wire.Send(wifi, Wire.V1(Wire.HeartBeatCmd, Wire.Id(7001), 4, robotId: 4), 62101);
        Assert.True(ProgramHost.WaitFor(() => m_host.Log.Contains("收到了串图传的包 当前：3 1 串图传：4 1"), 3000));
        Thread.Sleep(500);
        Assert.Equal(heartbeats + 1, m_host.PelsaCount("body=0200591B0000"));
    }

    [Fact]
    public void ABurstFromANewRobotKeepsOneServerLink()
    {
        using var robot = Wire.Udp();
        for (ushort seq = 1; seq <= 5; seq++)
        {
            Wire.Send(robot, Wire.V1(Wire.LoginCmd, Wire.Id(7003), seq), 62101);
        }

        Assert.True(m_host.WaitForStatus("S0Robot[1]"));
        Thread.Sleep(500);
        // Five logins sent without waiting must leave open minus close at exactly one server link.
        Assert.Equal(1, m_host.PelsaCount("open") - m_host.PelsaCount("close"));
    }

    [Fact]
    public void AcksAndRetransmission()
    {
        using var robot = Wire.Udp();
        var login = Login(robot, 8005, 5, seq: 10);
        var frame = Wire.V1(Wire.HeartBeatCmd, Wire.Id(8005), 11, robotId: 5, ackType: 1);
        Wire.Send(robot, frame, 62101);
        // Both copies are sent with ack_type 1, yet only a single ack is expected below.
        Wire.Send(robot, frame, 62101);

        // One ack within 450 ms: pack_type 1, body = the robot's seqnum.
        var got = Wire.ReceiveAll(m_port60000, 4300);
        // Byte 4 is pack_type, so this filter keeps the acks.
        var acks = got.Where(f => f[4] == 1).ToList();
        Assert.Single(acks);
        Assert.True(Wire.ValidV1(acks[0]));
        Assert.Equal(BitConverter.GetBytes((ushort)11), Wire.Body(acks[0]));

        // Echoes go out with ack_type 1 and come again each second, 3 more times.
        Assert.Equal(1, login[5]);
        // Login already took the first login echo, leaving 3 copies in the 4300 ms window, while
        // all 4 of the heartbeat's, the first included, fall inside it.
        Assert.Equal(3, got.Count(f => f.SequenceEqual(login)));
        var heartbeat = got.Where(f => f[4] == 0 && BitConverter.ToUInt16(f, 16) == Wire.HeartBeatCmd).ToList();
        Assert.Equal(4, heartbeat.Count);
        Assert.All(heartbeat, e => Assert.Equal(heartbeat[0], e));

        // An echo the robot acks comes no more.
        Wire.Send(robot, Wire.V1(Wire.HeartBeatCmd, Wire.Id(8005), 12, robotId: 5), 62101);
        var echo = Wire.Receive(m_port60000);
        // The ack's body is the echo's seqnum from bytes 6-7; after it, no resend may arrive for
        // 2500 ms.
        Wire.Send(robot, Wire.V1(Wire.HeartBeatCmd, echo.Skip(6).Take(2).ToArray(), 13, robotId: 5, packType: 1), 62101);
        Assert.Empty(Wire.ReceiveAll(m_port60000, 2500));
    }

    [Fact]
    public void BrokenFramesAreDroppedAndServingGoesOn()
    {
        using var robot = Wire.Udp();
        var badCrc8 = Wire.V1(Wire.LoginCmd, Wire.Id(7002), 1, 3);
        // Flipping byte 3 breaks the CRC8 and flipping the last byte breaks the CRC16; the login
        // with a 2-byte body falls short of the 4 bytes named in the expected console line.
        badCrc8[3] ^= 0xFF;
        var badCrc16 = Wire.V1(Wire.LoginCmd, Wire.Id(7002), 1, 3);
        badCrc16[badCrc16.Length - 1] ^= 0xFF;
        var shortBody = Wire.V1(Wire.LoginCmd, new byte[] { 1, 2 }, 1, 3);
        foreach (var frame in new[] { badCrc8, badCrc16, shortBody })
        {
            Wire.Send(robot, frame, 62101);
        }

        Assert.True(ProgramHost.WaitFor(() => m_host.ConsoleLines.Any(l => l.Contains("DecodeV1 CRC8 Error"))
            && m_host.ConsoleLines.Any(l => l.Contains("DecodeV1 CRC16 Error"))
            && m_host.ConsoleLines.Any(l => l.Contains("DecodeV1 header.datalen 2 < body size 4")), 3000));
        Assert.Null(Wire.Receive(m_port60000, 1000));
        Assert.Equal(0, m_host.PelsaCount("open"));

        // A valid login after the broken frames must still get its echo.
        Login(robot, 7002, 3);
    }

    [Fact]
    public void RobotOverTcpHasItsOwnServerLink()
    {
        using var tcp = new TcpClient();
        tcp.Connect(IPAddress.Loopback, 15861);
        var stream = tcp.GetStream();
        stream.ReadTimeout = 3000;
        var frame = Wire.V1(Wire.LoginCmd, Wire.Id(9006), 1, robotId: 6);
        stream.Write(frame);

        var echo = new byte[frame.Length];
        stream.ReadExactly(echo);
        Assert.True(Wire.ValidV1(echo));
        Assert.Equal(Wire.LoginCmd, BitConverter.ToUInt16(echo, 16));
        Assert.Equal(Wire.Id(9006), Wire.Body(echo));

        // Stray bytes and a frame of no known id, in one write with a heartbeat: the stream resyncs
        // and reads on to the heartbeat.
        var heartbeat = Wire.V1(Wire.HeartBeatCmd, Wire.Id(9006), 3, robotId: 6);
        stream.Write(new byte[] { 0x00, 0x5A }.Concat(Wire.V1(0x7777, new byte[2], 2, robotId: 6)).Concat(heartbeat).ToArray());
        // The heartbeat has a 4-byte body just as the login had, so the same buffer holds its echo
        // exactly.
        stream.ReadExactly(echo);
        Assert.Equal(Wire.HeartBeatCmd, BitConverter.ToUInt16(echo, 16));

        // 2E 23 00 00 is 9006 little-endian; the server must have seen that login body only once.
        Assert.Equal(1, m_host.PelsaCount("body=01002E230000"));
        Assert.True(m_host.WaitForStatus("S0Robot[1]"));

        // Closing the TCP connection must close the robot's server link and leave no translator.
        tcp.Close();
        Assert.True(ProgramHost.WaitFor(() => m_host.PelsaCount("close") == 1, 3000));
        Assert.True(m_host.WaitForStatus("Translator count 0"));
    }
}
