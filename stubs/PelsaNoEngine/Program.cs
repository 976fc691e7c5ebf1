// Stand-in for the match server (process name PelsaNoEngine) that AdapterSvrS0 bridges to.
// It listens on TCP 127.0.0.1:54998, cuts each connection's stream into S1 frames (12-byte
// header, little-endian dataLen at byte 4, then the body), prints one line per frame and writes
// the frame back unchanged on the same connection.
using System.Net;
using System.Net.Sockets;

var listener = new TcpListener(IPAddress.Loopback, 54998);
listener.Start();
Console.WriteLine("PelsaNoEngine listening on 127.0.0.1:54998");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

static async Task Serve(TcpClient client)
{
    string peer = client.Client.RemoteEndPoint.ToString();
    Console.WriteLine($"open {peer}");
    var stream = client.GetStream();
    var header = new byte[12];
    try
    {
        while (await ReadExactly(stream, header))
        {
            int protoId = BitConverter.ToUInt16(header, 0);
            int dataLen = (int)BitConverter.ToUInt32(header, 4);
            var body = new byte[dataLen];
            if (!await ReadExactly(stream, body))
            {
                break;
            }
            Console.WriteLine($"frame {peer} protoID={protoId} dataLen={dataLen} body={Convert.ToHexString(body)}");
            await stream.WriteAsync(header.Concat(body).ToArray());
        }
    }
    catch (IOException)
    {
    }
    Console.WriteLine($"close {peer}");
    client.Close();
}

static async Task<bool> ReadExactly(NetworkStream stream, byte[] buffer)
{
    int read = 0;
    while (read < buffer.Length)
    {
        int n = await stream.ReadAsync(buffer.AsMemory(read));
        if (n == 0)
        {
            return false;
        }
        read += n;
    }
    return true;
}
