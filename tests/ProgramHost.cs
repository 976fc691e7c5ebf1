using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("CollectionsByName", "AdapterSvrS0.Tests")]

/// <summary>
/// Collections run one at a time, by name: "program" (the built program as a process) before
/// "z in-process" (the service started inside the test host, which keeps its ports).
/// </summary>
public class CollectionsByName : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}

[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<ProgramHost>
{
}

/// <summary>
/// Runs PelsaNoEngine and AdapterSvrS0 as the README starts them, the adapter from a fresh copy
/// of its output folder, and reads what they print and log.
/// </summary>
public sealed class ProgramHost : IDisposable
{
    public static readonly string Configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
    public static readonly string Root = FindRoot();
    public static readonly string BuildDir = Path.Combine(Root, "src", "bin", Configuration, "net10.0");
    public static readonly string PelsaExe = Path.Combine(Root, "stubs", "PelsaNoEngine", "bin", Configuration, "net10.0", "PelsaNoEngine");

    public string AppDir;
    public Process Adapter;
    public Process Pelsa;
    public ConcurrentQueue<string> PelsaLines = new ConcurrentQueue<string>();
    public ConcurrentQueue<string> ConsoleLines = new ConcurrentQueue<string>();

    static ProgramHost()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "AdapterSvrS0.csproj")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    /// <summary>
    /// (Re)starts the adapter with the two config flags, and PelsaNoEngine if it is not running.
    /// </summary>
    public void Start(bool mirror = false, bool wifiExtra = false)
    {
        StopAdapter();
        // PelsaNoEngine's lines start anew once the old adapter's links have closed.
        WaitFor(() => PelsaCount("open") == PelsaCount("close"), 3000);
        PelsaLines.Clear();
        if (Pelsa == null || Pelsa.HasExited)
        {
            PelsaLines = new ConcurrentQueue<string>();
            Pelsa = Launch(PelsaExe, "", PelsaLines, Encoding.UTF8);
            Assert.True(WaitFor(() => PelsaLines.Any(l => l.Contains("listening")), 10000), "PelsaNoEngine did not start");
        }

        AppDir = Path.Combine(Path.GetTempPath(), "AdapterSvrS0.Tests." + Guid.NewGuid().ToString("N"));
        // What the program writes at run time (logs, dumps, commands, markers) is left behind.
        foreach (var file in Directory.GetFiles(BuildDir, "*", SearchOption.AllDirectories)
            .Where(f => !Regex.IsMatch(Path.GetRelativePath(BuildDir, f), @"^logs/|^dump_info|^command|rmdata")))
        {
            var target = Path.Combine(AppDir, Path.GetRelativePath(BuildDir, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText(Path.Combine(AppDir, "AdapterSvrS0Config.xml"),
            $"<AdapterSvrS0Config><SendRobotWifiAdditionalPackages>{wifiExtra.ToString().ToLower()}</SendRobotWifiAdditionalPackages>" +
            $"<SendTrafficToMirrorServer>{mirror.ToString().ToLower()}</SendTrafficToMirrorServer></AdapterSvrS0Config>");

        ConsoleLines = new ConcurrentQueue<string>();
        Adapter = Launch(Path.Combine(AppDir, "AdapterSvrS0"), "show:1", ConsoleLines, Encoding.GetEncoding(936));
        Assert.True(WaitFor(() => Log.Contains("Translator count"), 15000), "AdapterSvrS0 wrote no status line");
    }

    public static Process Launch(string exe, string args, ConcurrentQueue<string> lines, Encoding encoding)
    {
        var info = new ProcessStartInfo(exe, args)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = encoding,
            UseShellExecute = false,
        };
        var process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public void StopAdapter()
    {
        if (Adapter != null && !Adapter.HasExited)
        {
            Adapter.Kill();
            Adapter.WaitForExit();
        }
        if (AppDir != null)
        {
            Directory.Delete(AppDir, true);
            AppDir = null;
        }
    }

    public void Dispose()
    {
        StopAdapter();
        if (Pelsa != null && !Pelsa.HasExited)
        {
            Pelsa.Kill();
            Pelsa.WaitForExit();
        }
    }

    public string Log
    {
        get
        {
            var path = Path.Combine(AppDir, "logs", "AdapterSvrS0.log");
            if (!File.Exists(path))
            {
                return "";
            }
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return new StreamReader(stream).ReadToEnd();
        }
    }

    /// <summary>
    /// The newest status line, written once a second.
    /// </summary>
    public string LastStatus => Log.Split('\n').Last(l => l.Contains("Translator count"));

    public bool WaitForStatus(string part, int ms = 5000)
    {
        return WaitFor(() => Log.Contains("Translator count") && LastStatus.Contains(part), ms);
    }

    public int PelsaCount(string part) => PelsaLines.Count(l => l.Contains(part));

    public void Command(string text)
    {
        File.WriteAllText(Path.Combine(AppDir, "command.txt"), text + "\n");
        Assert.True(WaitFor(() => !File.Exists(Path.Combine(AppDir, "command.txt")), 5000), "command.txt was not read");
    }

    public static bool WaitFor(Func<bool> condition, int ms)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < ms)
        {
            if (condition())
            {
                return true;
            }
            Thread.Sleep(50);
        }
        return condition();
    }
}

/// <summary>
/// Frames as robots and clients send them, and UDP sockets on 127.0.0.1.
/// </summary>
public static class Wire
{
    public const int LoginCmd = 0x0101;
    public const int HeartBeatCmd = 0x0102;

    /// <summary>
    /// V1: 0x5A, datalen | version 1 &lt;&lt; 12, crc8, pack_type, ack_type, seqnum, robot {type,id},
    /// sender {type,id,sub}, receiver {type,id,sub}, protoid, body, crc16.
    /// </summary>
    public static byte[] V1(int cmd, byte[] body, ushort seq, byte robotId = 3, byte packType = 0, byte ackType = 0, byte robotType = 1)
    {
        var h = new List<byte> { 0x5A };
        h.AddRange(BitConverter.GetBytes((ushort)(body.Length | 1 << 12)));
        h.Add(CRCCheck.GetCRC8(h.ToArray(), 0, 3));
        h.Add(packType);
        h.Add(ackType);
        h.AddRange(BitConverter.GetBytes(seq));
        h.AddRange(new byte[] { robotType, robotId, robotType, robotId, 0, 0x80, 0, 0 });
        h.AddRange(BitConverter.GetBytes((ushort)cmd));
        return WithCrc16(h, body);
    }

    /// <summary>
    /// V3: 0x5A, datalen (version 0), seqnum, robot, sender, receiver {type,id}, protoid, crc8.
    /// </summary>
    public static byte[] V3(int cmd, byte[] body, ushort seq, byte robotId = 3, byte robotType = 1)
    {
        var h = new List<byte> { 0x5A };
        h.AddRange(BitConverter.GetBytes((ushort)body.Length));
        h.AddRange(BitConverter.GetBytes(seq));
        h.AddRange(new byte[] { robotType, robotId, robotType, robotId, 0x80, 0 });
        h.AddRange(BitConverter.GetBytes((ushort)cmd));
        h.Add(CRCCheck.GetCRC8(h.ToArray(), 0, h.Count));
        return WithCrc16(h, body);
    }

    static byte[] WithCrc16(List<byte> header, byte[] body)
    {
        header.AddRange(body);
        var frame = header.ToArray();
        return frame.Concat(BitConverter.GetBytes(CRCCheck.GetCRC16(frame, 0, frame.Length))).ToArray();
    }

    /// <summary>
    /// Logs robot (type 1, robotId) in on the wifi link; returns the echoed login from port 60000.
    /// </summary>
    public static byte[] Login(UdpClient robot, UdpClient port60000, uint identifier, byte robotId, ushort seq = 1)
    {
        Send(robot, V1(LoginCmd, Id(identifier), seq, robotId), 62101);
        var echo = Receive(port60000);
        Assert.NotNull(echo);
        return echo;
    }

    public static byte[] Id(uint robotIdentifier) => BitConverter.GetBytes(robotIdentifier);

    public static byte[] S1(ushort protoId, byte[] body)
    {
        var frame = new byte[12 + body.Length];
        BitConverter.GetBytes(protoId).CopyTo(frame, 0);
        BitConverter.GetBytes((uint)body.Length).CopyTo(frame, 4);
        body.CopyTo(frame, 12);
        return frame;
    }

    public static byte[] F1(ushort protoId, byte[] body)
    {
        var frame = new byte[7 + body.Length];
        frame[0] = 0xF1;
        BitConverter.GetBytes(protoId).CopyTo(frame, 3);
        BitConverter.GetBytes((ushort)body.Length).CopyTo(frame, 5);
        body.CopyTo(frame, 7);
        return frame;
    }

    public static UdpClient Udp(int port = 0)
    {
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        udp.Client.ReceiveTimeout = 3000;
        return udp;
    }

    public static void Send(UdpClient udp, byte[] frame, int port)
    {
        udp.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, port));
    }

    /// <summary>
    /// The next datagram within ms, or null.
    /// </summary>
    public static byte[] Receive(UdpClient udp, int ms = 3000)
    {
        udp.Client.ReceiveTimeout = ms;
        try
        {
            IPEndPoint from = null;
            return udp.Receive(ref from);
        }
        catch (SocketException)
        {
            return null;
        }
    }

    /// <summary>
    /// All datagrams that arrive within ms.
    /// </summary>
    public static List<byte[]> ReceiveAll(UdpClient udp, int ms)
    {
        var all = new List<byte[]>();
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < ms)
        {
            var d = Receive(udp, (int)Math.Max(1, ms - clock.ElapsedMilliseconds));
            if (d != null) all.Add(d);
        }
        return all;
    }

    /// <summary>
    /// A new UDP session drops the datagram that opens it while its server link is made, so the
    /// frame is sent again until the answer comes.
    /// </summary>
    public static byte[] Ask(UdpClient udp, byte[] frame, int port)
    {
        for (int i = 0; i < 5; i++)
        {
            Send(udp, frame, port);
            var answer = Receive(udp, 1000);
            if (answer != null) return answer;
        }
        return null;
    }

    /// <summary>
    /// Valid CRC8 (V1: bytes 0-2) and CRC16 trailer of a V1 frame.
    /// </summary>
    public static bool ValidV1(byte[] f)
    {
        return f.Length >= 20 && f[3] == CRCCheck.GetCRC8(f, 0, 3)
            && BitConverter.ToUInt16(f, f.Length - 2) == CRCCheck.GetCRC16(f, 0, f.Length - 2);
    }

    public static byte[] Body(byte[] v1) => v1.Skip(18).Take(v1.Length - 20).ToArray();
}
