/*
 * Starts the server's network side. Four UDP listeners each get one handler instance. Three TCP
 * listeners build a new visitor handler, server handler and translator for every accepted
 * connection. Each accepted TCP visitor opens its own link to the match server; only then is it
 * registered with AdapterSvrMgr, given a Translator that holds both channels, and allowed to read.
 * Redis publish and set calls share one multiplexer whose connection starts here.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using DotNetty.Buffers;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using StackExchange.Redis;

/// <summary>
/// Opens the seven visitor listeners, pairs each accepted TCP visitor with its own link to the
/// match server, and holds the mirror socket and the Redis connection.
/// </summary>
public class NetworkingInitHandler
{
    /// <summary>
    /// One thread accepts TCP connections. The worker group runs the UDP channels, the accepted
    /// visitors and every server link.
    /// </summary>
    private MultithreadEventLoopGroup m_bossGroup = new MultithreadEventLoopGroup(1);
    private MultithreadEventLoopGroup m_workerGroup = new MultithreadEventLoopGroup();

    // 流量镜像用的UDP Socket
    public Socket _udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

    /// <summary>
    /// The connect Task is kept instead of its result, so InitNetworking does not wait for Redis.
    /// RedisPublish and RedisSet block on it the first time they run.
    /// </summary>
    private Task<ConnectionMultiplexer> m_redis;

    public void InitNetworking()
    {
        AdapterSvrMgr mgr = AdapterSvrMgr.Instance;

        // abortConnect=false: while Redis is down the connection is retried in the background.
        m_redis = ConnectionMultiplexer.ConnectAsync("127.0.0.1:6379,abortConnect=false");

        // The decoders read input.Array from index 0, so buffers are unpooled.
        mgr.m_S0RobotUDP_ServerChannels["udp_wifi"] = BindUdp(AdapterSvrMgr.S0_UDPWifi_PORT_ROBOT, new S0RobotUdpWifiHandler());
        mgr.m_S0RobotUDP_ServerChannels["udp_video"] = BindUdp(AdapterSvrMgr.S0_UDPVideo_PORT_ROBOT, new S0RobotUdpVideoHandler());
        mgr.m_S0ClientUDP_ServerChannel = BindUdp(AdapterSvrMgr.S0_UDP_PORT_CLIENT, new S0ClientUdpHandler());
        mgr.m_S1ClientUDP_ServerChannel = BindUdp(AdapterSvrMgr.S1_UDP_PORT_CLIENT, new S1ClientUdpHandler());

        // Factories are used so that every accepted connection gets its own handler objects and
        // translator instead of sharing one instance's state.
        BindTcp(AdapterSvrMgr.S0_TCP_PORT_ROBOT, () => new S0RobotTcpHandler(), () => new S0S1RtoSTcpHandler(),
            (v, s) => mgr.Add_S0RobotTCP(v, s), () => new S0RobotTranslator());
        BindTcp(AdapterSvrMgr.S0_TCP_PORT_CLIENT, () => new S0ClientTcpHandler(), () => new S0S1CtoSTcpHandler(),
            (v, s) => mgr.Add_S0ClientTCP(v, s), () => new S0ClientTranslator());
        BindTcp(AdapterSvrMgr.S1_TCP_PORT_CLIENT, () => new S1ClientTcpHandler(), () => new S1S1CtoSTcpHandler(),
            (v, s) => mgr.Add_S1ClientTCP(v, s), () => new S1ClientTranslator());

        // The port numbers in this text are literals and do not follow the AdapterSvrMgr port
        // constants.
        Logger.LogInfo("[Networking] listening: robot tcp 15861 udp 62101/62102, S0 client tcp 15862 udp 15863, S1 client tcp 64998 udp 64999");
    }

    /// <summary>
    /// A dual-stack UDP listener: IPv4 senders arrive as [::ffff:a.b.c.d]:port.
    /// </summary>
    private IChannel BindUdp(int port, IChannelHandler handler)
    {
        var bootstrap = new Bootstrap();
        bootstrap.Group(m_workerGroup)
            .ChannelFactory(() => new SocketDatagramChannel(new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp) { DualMode = true }))
            .Option(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
            .Handler(handler);
        // .Result blocks until the bind completes. A failed bind, such as a port already in use,
        // throws out of InitNetworking.
        return bootstrap.BindAsync(IPAddress.IPv6Any, port).Result;
    }

    /// <summary>
    /// An accepted visitor reads nothing until its server link is up, its session is added and its
    /// translator is posted, so that its first frames find both.
    /// </summary>
    private void BindTcp(int port, Func<IChannelHandler> vistorHandler, Func<IChannelHandler> serverHandler,
        Func<IChannel, IChannel, int> addSession, Func<Translator> newTranslator)
    {
        var bootstrap = new ServerBootstrap();
        // With AutoRead off, an accepted visitor's data stays unread until its setup below
        // finishes.
        bootstrap.Group(m_bossGroup, m_workerGroup)
            .Channel<TcpServerSocketChannel>()
            .ChildOption(ChannelOption.TcpNodelay, true)
            .ChildOption(ChannelOption.AutoRead, false)
            .ChildOption(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
            .ChildHandler(new ActionChannelInitializer<ISocketChannel>(vistor =>
            {
                // The visitor handler goes into the pipeline at once, before the server link
                // exists, so it is already in place when reading is enabled.
                vistor.Pipeline.AddLast(vistorHandler());
                ConnectServer(serverHandler()).ContinueWith(task =>
                {
                    // On a failed connect the visitor is closed without ever being read. No
                    // session or translator is created for it.
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        Logger.LogInfo($"[Networking] TCP连接RMServer失败, close visitor {vistor.RemoteAddress}: {task.Exception}");
                        vistor.CloseAsync();
                        return;
                    }
                    IChannel server = task.Result;
                    // The session is registered before the translator is posted. The int that
                    // addSession returns is ignored.
                    addSession(vistor, server);

                    Translator translator = newTranslator();
                    translator.m_data.SetVistorChannel("tcp", vistor);
                    translator.m_data.SetServerChannel("tcp", server);
                    // The uid is the visitor channel's hash code.
                    translator.Init(vistor.GetHashCode());
                    var ev = new ToAdapterSvr_AddTranslatorEvent();
                    ev.user = translator;
                    // The translator reaches AdapterSvr through its event queue, not by a direct
                    // call from this network thread.
                    AdapterSvr.CurrInstance.PostEvent(-1, ev);

                    Logger.LogInfo($"[Networking] {translator.GetType().Name} visitor {vistor.RemoteAddress} server link {server.LocalAddress}");
                    vistor.Configuration.AutoRead = true;
                });
            }));
        // Blocks until the port is bound. The listening channel is neither returned nor kept.
        bootstrap.BindAsync(IPAddress.Any, port).Wait();
    }

    private Task<IChannel> ConnectServer(IChannelHandler handler)
    {
        var bootstrap = new Bootstrap();
        bootstrap.Group(m_workerGroup)
            .Channel<TcpSocketChannel>()
            .Option(ChannelOption.TcpNodelay, true)
            .Option(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
            .Handler(handler);
        // Every visitor gets a separate connection to the same address. IPAddress.Parse throws if
        // SERVER_IP is not a literal IP address.
        return bootstrap.ConnectAsync(new IPEndPoint(IPAddress.Parse(AdapterSvrMgr.SERVER_IP), AdapterSvrMgr.S1_TCP_PORT_SERVER));
    }

    public void RedisPublish(string channel, string data)
    {
        try
        {
            // Publish waits for the send. A failure is only logged, so the caller continues
            // without the message being delivered.
            m_redis.Result.GetSubscriber().Publish(RedisChannel.Literal(channel), data);
        }
        catch (Exception e)
        {
            Logger.LogError($"[Redis] Publish {channel} failed: {e.Message}");
        }
    }

    public void RedisSet(string key, string val)
    {
        try
        {
            // StringSet overwrites any existing value for key.
            m_redis.Result.GetDatabase().StringSet(key, val);
        }
        catch (Exception e)
        {
            Logger.LogError($"[Redis] Set {key} failed: {e.Message}");
        }
    }
}
