/*
 * Tests start the program through the shared ProgramHost fixture and check it only from outside,
 * through sockets, its log text and process exits. One test checks that the ports are open, that
 * the log keeps growing, that a second copy exits and that the adapter ends once Pelsa is killed.
 * The other restarts the adapter without a config file and looks for the crash report in the log.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[Collection("program")]
public class StartTests
{
    private readonly ProgramHost m_host;

    public StartTests(ProgramHost host)
    {
        m_host = host;
    }

    [Fact]
    public void StartsListensLogsStaysSingleAndEndsWithTheEngine()
    {
        m_host.Start();

        foreach (int port in new[] { 15861, 15862, 64998 })
        {
            using var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
        }
        // Binding a UdpClient here must fail with AddressAlreadyInUse, which shows the running
        // program already holds each port.
        foreach (int port in new[] { 15863, 62101, 62102, 64999 })
        {
            var e = Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Loopback, port)));
            Assert.Equal(SocketError.AddressAlreadyInUse, e.SocketErrorCode);
        }
        // Takes the current count of "Translator count" lines, then waits up to 4000 ms for at
        // least two more.
        int lines = m_host.Log.Split('\n').Count(l => l.Contains("Translator count"));
        Assert.True(ProgramHost.WaitFor(() => m_host.Log.Split('\n').Count(l => l.Contains("Translator count")) >= lines + 2, 4000));

        var second = Process.Start(Path.Combine(m_host.AppDir, "AdapterSvrS0"), "show:1");
        // The second copy must exit within 5 s while the first adapter keeps running.
        Assert.True(second.WaitForExit(5000), "a second copy kept running");
        Assert.False(m_host.Adapter.HasExited);

        m_host.Pelsa.Kill();
        Assert.True(m_host.Adapter.WaitForExit(3000), "the adapter outlived PelsaNoEngine");
    }

    [Fact]
    public void UnhandledExceptionLandsInTheLog()
    {
        m_host.Start();
        m_host.Adapter.Kill();
        m_host.Adapter.WaitForExit();
        // Without the robot type table, RobotLoginConfig.LoadConfig throws at start, which nothing catches.
        File.Delete(Path.Combine(m_host.AppDir, "Config", "GateStandardRobotType.csv"));
        m_host.Adapter = ProgramHost.Launch(Path.Combine(m_host.AppDir, "AdapterSvrS0"), "show:1", m_host.ConsoleLines, Encoding.GetEncoding(936));

        // The missing table makes start-up throw, so the adapter should exit within 5 s.
        Assert.True(m_host.Adapter.WaitForExit(5000));
        string log = m_host.Log;
        Assert.Contains("[CrashReport] Unhandled exception: System.IO.FileNotFoundException", log);
        Assert.Contains("at RobotLoginConfig.LoadConfig", log);
    }
}
