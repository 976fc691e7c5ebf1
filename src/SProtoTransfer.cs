/*
 * Turns bytes from S0 clients into ToAdapterSvr_RecvProtoEvent objects and hands them to
 * AdapterSvrMgr. S0ProtoClientDecoder cuts one frame from the front of a byte buffer: it realigns
 * to the 0xF1 start byte, reads a fixed-size ProtoClientHeader, waits until datalen body bytes are
 * present, decodes the body by protocol id, and moves any leftover bytes to the start of the
 * buffer. S0ClientTcpHandler collects a connection's reads in its own buffer and decodes frames in
 * a loop. S0ClientUdpHandler decodes each datagram on its own and, for an unknown sender, first
 * opens a TCP connection to the local server and posts a translator for the pair.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Timers;
using Timer = System.Timers.Timer;
using Google.Protobuf;
using System.Runtime.CompilerServices;
using System.Net;
using DotNetty.Buffers;
using DotNetty.Common.Utilities;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using DotNetty.Common;
using NLog;

#region S0 ClientCmd decoder
public static class S0ProtoClientDecoder
{
    /// <summary>
    /// 解析收到的数据包来创建ToAdapterEvent(ToAdapterSvr_RecvS0ProtoEvent)
    /// </summary>
    /// <returns></returns>
    public static ToAdapterSvr_RecvProtoEvent Decode(IByteBuffer input)
    {
        //--计算包头长度
        int headersize = Marshal.SizeOf(typeof(ProtoClientHeader));

        //--先判断剩余的数据长度超过了头部的长度
        if (input.ReadableBytes < headersize)
        {
            return (null);
        }

        //--首字节不是包头标识，由于tcp粘包的原因导致的，我们自己做一个断包处理
        if (input.Array[0] != 0xF1)
        {
            // Example: the bytes 00 12 F1 … shift left by two so that F1 lands at index 0. If no
            // F1 appears, the readable bytes are discarded.
            RelocateHeader(ref input);
        }

        //--重新判断剩余的数据长度超过了头部的长度
        if (input.ReadableBytes < headersize)
        {
            return (null);
        }

        //--转换头部
        var header = (ProtoClientHeader)ProtoManager.BytesToStruct(input.Array, 0, typeof(ProtoClientHeader));

        //--计算数据包总共的长度
        int totalsize = headersize + header.datalen;

        //--再次判断剩余的长度是否超过了包的长度
        if (input.ReadableBytes < totalsize)
        {
            // Example: with header size H and datalen 10, fewer than H+10 readable bytes means the
            // frame is incomplete, and null is returned.
            return (null);
        }

        object body = null;
        // Known protocol ids decode into their struct type; unknown ids keep the raw body bytes so
        // they can still be forwarded.
        Type body_type = S0ProtoDef.GetType(header.protoid);

        //--如果存在包体的类型那么我们转换他
        if (body_type != null)
        {
            body = ProtoManager.BytesToStruct(input.Array, headersize, body_type);
        }
        else
        {
            //--不存在包体的类型按原始字符串转发和广播
            byte[] converdata = new byte[header.datalen];
            Array.Copy(input.Array, headersize, converdata, 0, header.datalen);
            body = converdata;
        }

        //--把整个包的body也解析出来后需要对字节读取器进行处理
        if (input.WriterIndex == totalsize)
        {
            // When exactly one frame filled the buffer, the buffer is simply cleared.
            input.Clear();
        }
        else
        {
            //--不相等的情况下我们需要把后面的接着的全部拿出来，然后重新写回字节读取器
            byte[] re_archive_bytes = new byte[input.WriterIndex - totalsize];
            // Example: with totalsize 30 and WriterIndex 45, the 15 bytes after the frame become
            // the buffer's new content, starting at index 0.
            Array.Copy(input.Array, totalsize, re_archive_bytes, 0, input.WriterIndex - totalsize);
            input.Clear();
            input.WriteBytes(re_archive_bytes);
        }

        //--把结果封装起来然后发送给其他组件
        ToAdapterSvr_RecvProtoEvent ev = new ToAdapterSvr_RecvProtoEvent();
        ev.s0cheader = header;
        ev.s0cbody = body;

        return ev;
    }

    /// <summary>
    /// Scans from index 1 for the next 0xF1 and moves everything from there to the start of the
    /// buffer. Only the buffer's contents change; the caller's reference stays the same object.
    /// </summary>
    static void RelocateHeader(ref IByteBuffer input)
    {
        int datalen = input.ReadableBytes;
        int i = 1;
        for (i = 1; i < datalen; i++)
        {
            if (input.Array[i] == 0xF1)
            {
                break;
            }
        }

        //--经过迭代后把剩下的数据再次归档
        var re_archive_bytes = new byte[input.WriterIndex - i];
        Array.Copy(input.Array, i, re_archive_bytes, 0, input.WriterIndex - i);
        input.Clear();
        input.WriteBytes(re_archive_bytes);
    }
}
#endregion

#region S0 Client tcp handler

/// <summary>
/// 自定义通道Handler，负责处理接收到的数据包，以及连接时的相关初始化操作
/// </summary>
public class S0ClientTcpHandler : MyChannelHandlerAdapter
{
    /// <summary>
    /// Per-connection reassembly buffer, created in ChannelRegistered with a 10 KB initial capacity
    /// and released in ChannelInactive.
    /// </summary>
    IByteBuffer m_buffer;

    #region 客户端连接时
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        //--创建一个字节读取器，用来解析接收到的字节数据
        m_buffer = Unpooled.Buffer(1024 * 10);
    }
    #endregion

    #region 接收数据时
    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        // The bytes are copied into m_buffer before the incoming buffer is released, so the
        // release does not affect decoding.
        m_buffer.WriteBytes((IByteBuffer)message);
        //--Release Msg 回归引用计数器：字节已复制到 m_buffer，解码抛出异常时也不会泄漏
        ReferenceCountUtil.Release(message);

        //--循环解析缓冲区中的完整数据包
        ToAdapterSvr_RecvProtoEvent ev;
        // Decodes frames until Decode returns null. A frame with no body, or a channel not
        // registered with AdapterSvrMgr, stops the loop and leaves any later bytes in m_buffer for
        // the next read.
        do
        {
            ev = S0ProtoClientDecoder.Decode(m_buffer);
            if (ev != null)
            {
                if (ev.s0cbody == null)
                {
                    break;
                }

                var clientchannel = context.Channel;
                if (AdapterSvrMgr.Instance.GetVal_S0ClientTCP(clientchannel) == null)
                {
                    break;
                }

                // The channel's hash code is the uid that ties this connection's events together
                // in AdapterSvrMgr.
                ev.uid = clientchannel.GetHashCode();

                //--加入最后发送包的列表中
                LastRecvProtoInfo info = new LastRecvProtoInfo();
                AdapterSvrMgr.Instance.AddToLastRecvList(ev.uid, info);

                //--分发给各路队列进行处理
                AdapterSvrMgr.Instance.SendRecvProtoEvent(ev.uid, ev);
            }
        } while (ev != null);
    }
    #endregion

    #region 客户端断开时
    /// <summary>
    /// Frees the reassembly buffer first, then unregisters the channel from AdapterSvrMgr if it was
    /// known, before passing the event on.
    /// </summary>
    public override void ChannelInactive(IChannelHandlerContext context)
    {
        if (m_buffer != null)
        {
            m_buffer.Release();
            m_buffer = null;
        }

        //--获取当前连接成功的通道
        var channel = context.Channel;

        if (AdapterSvrMgr.Instance.ContainsKey_S0ClientTCP(channel))
        {
            AdapterSvrMgr.Instance.Disconnect_S0ClientTCP(channel);
        }

        base.ChannelInactive(context);
    }
    #endregion

    #region 异常捕获

    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        Shell.LogInfo_Debug(LogType.Log_Other, 0, "S0ClientTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);

        base.ExceptionCaught(context, exception);
    }

    #endregion
}

#endregion

#region S0 Client udp handler
/// <summary>
/// Each datagram is decoded alone; no bytes carry over from one datagram to the next.
/// </summary>
public class S0ClientUdpHandler : MyChannelHandlerAdapter
{
    #region 客户端连接
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
    }
    #endregion

    #region 接收数据时
    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        DatagramPacket packet = message as DatagramPacket;
        // Datagrams whose sender endpoint hashes to this fixed value are released and ignored.
        if (packet.Sender.GetHashCode() == -1630021378)
        {
            ReferenceCountUtil.Release(message);

            return;
        }
        //--如果连接不存在那么我们认为是个新的连接进入
        if (AdapterSvrMgr.Instance.ContainsKey_S0ClientUDP(packet.Sender) == false)
        {
            // An unknown sender is put on the warm list, and a TCP connection to SERVER_IP at
            // S1_TCP_PORT_SERVER is started. The datagram is still decoded further down in the
            // same call.
            AdapterSvrMgr.Instance.AddToWarmList(packet.Sender.GetHashCode());

            //--然后调用转换器去连接本地 focus 服务的 Tcp
            IPEndPoint focus = new IPEndPoint(IPAddress.Parse(AdapterSvrMgr.SERVER_IP), AdapterSvrMgr.S1_TCP_PORT_SERVER);
            Bootstrap bootstrap = new Bootstrap();
            bootstrap
                .Group(smNettyGroup)
                .Channel<TcpSocketChannel>()
                .Option(ChannelOption.TcpNodelay, true)
                .Option(ChannelOption.SoKeepalive, true)
                .Option(ChannelOption.Allocator, UnpooledByteBufferAllocator.Default)
                .Handler(new ActionChannelInitializer<ISocketChannel>(channel_server =>
                {

                    //--看是不是已经存在双向转换器了如果存在，我们就不再管理了
                    if (AdapterSvrMgr.Instance.ContainsKey_S0ClientUDP(packet.Sender))
                    {
                        // Several datagrams from one new sender can each start a connection before
                        // any of them registers. The first initializer to run registers the pair,
                        // and later ones close their channel.
                        Shell.LogError_Debug(LogType.Log_Other, 0, String.Format("[S0Client Udp Handler Error] EndPoint 已经建立tcp连接，无需重复建立"));

                        channel_server.CloseAsync();
                        return;
                    }

                    int udpcount = AdapterSvrMgr.Instance.Add_S0ClientUDP(packet.Sender, channel_server, false);

                    Common._Trace(string.Format("\r\n+ S0 Client UdpTcp Count {0}", udpcount));

                    channel_server.Pipeline.AddLast(new S0S1CtoSTcpHandler());

                    // The translator links the UDP sender to the new TCP channel, is keyed by the
                    // sender's hash code, and is posted to AdapterSvr for registration.
                    ToAdapterSvr_AddTranslatorEvent ev = new ToAdapterSvr_AddTranslatorEvent();
                    S0ClientTranslator con = new S0ClientTranslator();
                    ev.user = con;
                    con.m_data.SetVistorChannel("udp_wifi", packet.Sender);
                    con.m_data.SetServerChannel("tcp", channel_server);
                    con.Init(packet.Sender.GetHashCode());

                    AdapterSvr.CurrInstance.PostEvent(-1, ev);
                }));

            // Connects asynchronously without awaiting, so the decoding below runs whether or not
            // the connection succeeds.
            bootstrap.ConnectAsync(focus);
        }

        //--转换UDP为指定的ToAdapterSvr_RecvProtoEvent
        var ev2 = S0ProtoClientDecoder.Decode(packet.Content);
        if (ev2 != null)
        {
            if (ev2.s0cbody == null)
            {
                ReferenceCountUtil.Release(message);
                return;
            }

            var ep = packet.Sender;
            // A sender without a registered UDP entry has its datagram released and dropped; this
            // can include a sender whose connection was only just started above.
            if ((AdapterSvrMgr.Instance.GetVal_S0ClientUDP(ep) == null))
            {
                ReferenceCountUtil.Release(message);
                return;
            }

            // As with TCP, the endpoint's hash code serves as the uid.
            ev2.uid = ep.GetHashCode();

            LastRecvProtoInfo info = new LastRecvProtoInfo();
            //--加入最后发送包的列表中
            AdapterSvrMgr.Instance.AddToLastRecvList(ev2.uid, info);

            //--分发给各路队列进行处理
            AdapterSvrMgr.Instance.SendRecvProtoEvent(ev2.uid, ev2);
        }

        // Each return path releases the datagram exactly once.
        ReferenceCountUtil.Release(message);
    }



    #endregion
}

#endregion
