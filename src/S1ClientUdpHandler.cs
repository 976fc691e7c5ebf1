/*
 * Bridges UDP client datagrams to per-sender TCP connections to the server. A datagram from an
 * unknown sender marks it warm and starts an asynchronous connect. The channel initializer then
 * registers the new TCP channel against that sender, adds the server-side handler, and posts an
 * event carrying a translator bound to both the sender and the channel. Every datagram's content
 * is decoded once. It is forwarded, keyed by the sender's hash code, only when it has a body and
 * the sender already has a registered channel. Because the connect is not awaited, a new sender's
 * first datagram may find no channel yet and be dropped.
 */
using DotNetty.Buffers;
using DotNetty.Common.Utilities;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using System.Net;

public class S1ClientUdpHandler : MyChannelHandlerAdapter
{
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
    }

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        var packet = message as DatagramPacket;

        // 清理掉 KeepAlive 信号
        if (packet.Sender.GetHashCode() == -1630021378)
        {
            ReferenceCountUtil.Release(message);
            return;
        }

        // 创建一个tcp连接到 "客户端"
        if (AdapterSvrMgr.Instance.ContainsKey_S1ClientUDP(packet.Sender) == false)
        {
            // 添加预备连接
            AdapterSvrMgr.Instance.AddToWarmList(packet.Sender.GetHashCode());

            // 建立连接到服务器
            var ipEndPoint = new IPEndPoint(IPAddress.Parse(AdapterSvrMgr.SERVER_IP), AdapterSvrMgr.S1_TCP_PORT_SERVER);
            // The initializer below runs later, once the connect proceeds; it captures
            // packet.Sender to know which endpoint the channel belongs to.
            var bootstrap = new Bootstrap();
            bootstrap.Group(MyChannelHandlerAdapter.smNettyGroup)
                .Channel<TcpSocketChannel>()
                .Option(ChannelOption.TcpNodelay, true)
                .Option(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
                .Handler(new ActionChannelInitializer<ISocketChannel>(channel_server =>
                {
                    // Several datagrams from one sender can each start a connect before the first
                    // initializer runs, so later duplicates are closed here.
                    if (AdapterSvrMgr.Instance.ContainsKey_S1ClientUDP(packet.Sender))
                    {
                        Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[S1Client Udp Handler Error] EndPoint 已经建立tcp连接，无需重复建立"));
                        channel_server.CloseAsync();
                        return;
                    }
                    
                    var count = AdapterSvrMgr.Instance.Add_S1ClientUDP(packet.Sender, channel_server, false);
                    Common._Trace(string.Format("\r\n+ S1 Client UdpTcp Count {0}", count));

                    channel_server.Pipeline.AddLast(new S1S1CtoSTcpHandler());

                    var evnt = new ToAdapterSvr_AddTranslatorEvent();
                    S1ClientTranslator user = new S1ClientTranslator();
                    evnt.user = user;
                    user.m_data.SetVistorChannel("udp_wifi", packet.Sender);
                    user.m_data.SetServerChannel("tcp", channel_server);
                    // The translator is initialized with the sender's hash, the same value used as
                    // uid for forwarded events.
                    user.Init(packet.Sender.GetHashCode());

                    // 发送事件
                    AdapterSvr.CurrInstance.PostEvent(-1, evnt);

                }));

            bootstrap.ConnectAsync(ipEndPoint);

        }

        // 再把包发给服务器
        var evnt2 = S1ProtoDecoder.Decode(packet.Content);
        if (evnt2 != null)
        {
            if (evnt2.s1cbody == null)
            {
                ReferenceCountUtil.Release(message);
                return;
            }

            var client_channel_dst = AdapterSvrMgr.Instance.GetVal_S1ClientUDP(packet.Sender);
            if (client_channel_dst == null)
            { // 连接已经断开了
                ReferenceCountUtil.Release(message);
                return;
            }

            evnt2.uid = packet.Sender.GetHashCode();
            
            var info = new LastRecvProtoInfo();
            AdapterSvrMgr.Instance.AddToLastRecvList(evnt2.uid, info);

            // 发送事件
            AdapterSvrMgr.Instance.SendRecvProtoEvent(evnt2.uid, evnt2);
        }

        // Each non-exceptional path releases the datagram exactly once.
        ReferenceCountUtil.Release(message);
    }
}
