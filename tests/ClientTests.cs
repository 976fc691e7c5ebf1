/*
 * Runs the built adapter against PelsaNoEngine and checks that client traffic over TCP and UDP
 * reaches the server and comes back: F1 frames are rewrapped for the server, S1 frames pass byte
 * for byte, and a session closed by command reopens from the same endpoint.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

[Collection("program")]
public class ClientTests
{
    private readonly ProgramHost m_host;

    public ClientTests(ProgramHost host)
    {
        m_host = host;
        m_host.Start();
    }

    /// <summary>
    /// Reads exactly answerLength bytes; an answer that is shorter or later than the 3000 ms
    /// ReadTimeout makes the read throw and fails the test.
    /// </summary>
    private static byte[] Exchange(int port, byte[] sent, int answerLength)
    {
        using var tcp = new TcpClient();
        tcp.Connect(IPAddress.Loopback, port);
        var stream = tcp.GetStream();
        stream.ReadTimeout = 3000;
        stream.Write(sent);
        var answer = new byte[answerLength];
        stream.ReadExactly(answer);
        return answer;
    }

    [Fact]
    public void S0ClientFramesReachTheServerAndComeBack()
    {
        // protoid 1 has a body type (4 bytes), protoid 500 none: both pass with their body.
        var typed = Wire.F1(1, Wire.Id(99));
        var raw = Wire.F1(500, new byte[] { 1, 2, 3, 4, 5 });
        var both = typed.Concat(raw).ToArray();

        // The two leading bytes go out in the same write ahead of both frames and are not part of
        // the expected answer.
        Assert.Equal(both, Exchange(15862, new byte[] { 0x00, 0x13 }.Concat(both).ToArray(), both.Length));
        // Each F1 frame reaches the server with protoID 9053 and a body of its F1 protoid,
        // little-endian, followed by its F1 body: protoid 1 with Id(99) gives 01 00 63 00 00 00
        // (dataLen 6), and protoid 500 gives F4 01 followed by 01 to 05.
        Assert.Equal(1, m_host.PelsaCount("protoID=9053 dataLen=6 body=010063000000"));
        Assert.Equal(1, m_host.PelsaCount("protoID=9053 dataLen=7 body=F4010102030405"));

        using var udp = Wire.Udp();
        Assert.Equal(raw, Wire.Ask(udp, raw, 15863));
        Assert.Equal(typed, Wire.Ask(udp, typed, 15863));
        Assert.True(m_host.WaitForStatus("S0Client[1]"));
    }

    [Fact]
    public void S1ClientFramesPassUnchanged()
    {
        var frame = Wire.S1(9000, new byte[] { 7, 8, 9 });
        Assert.Equal(frame, Exchange(64998, frame, frame.Length));
        Assert.Equal(1, m_host.PelsaCount("protoID=9000 dataLen=3 body=070809"));

        using var udp = Wire.Udp();
        var other = Wire.S1(9010, new byte[] { 1 });
        Assert.Equal(other, Wire.Ask(udp, other, 64999));
        Assert.Equal(1, m_host.PelsaCount("protoID=9010 dataLen=1 body=01"));
    }

    [Fact]
    public void ReleasedSessionStartsAnewFromTheSameEndpoint()
    {
        using var udp = Wire.Udp();
        var frame = Wire.S1(9001, new byte[] { 5 });
        Assert.Equal(frame, Wire.Ask(udp, frame, 64999));
        Assert.Equal(1, m_host.PelsaCount("open"));

        // A client's translator has s0 id 0.
        m_host.Command("close_one 0");
        Assert.True(ProgramHost.WaitFor(() => m_host.PelsaCount("close") == 1, 3000));
        Assert.True(m_host.WaitForStatus("Translator count 0"));

        // The same UDP socket, sending after the release, must cause a second server link to open.
        Assert.Equal(frame, Wire.Ask(udp, frame, 64999));
        Assert.Equal(2, m_host.PelsaCount("open"));
        Assert.True(m_host.WaitForStatus("S1Client[1]"));
    }
}
