/*
 * Reassembles a TCP client's byte stream and forwards each decoded protocol event to the adapter
 * manager. Registration allocates a 10 KB unpooled buffer. Each read appends to it and decodes
 * repeatedly until the decoder returns null, an event has no body, or the channel's paired
 * destination is gone. Each forwarded event is keyed by the channel's hash code. On inactivity the
 * buffer is released, and a registered channel and its pair are closed and removed.
 */
using DotNetty.Buffers;
using DotNetty.Common.Utilities;
using DotNetty.Transport.Channels;
using System;

public class S1ClientTcpHandler : MyChannelHandlerAdapter
{
    /// <summary>
    /// Lives across reads and is owned by this handler: allocated in ChannelRegistered, released in
    /// ChannelInactive.
    /// </summary>
    IByteBuffer m_buffer;

    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        // 开辟 10k 空间
        m_buffer = Unpooled.Buffer(10 * 1024);
    }

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        m_buffer.WriteBytes((IByteBuffer)message);
        // The bytes now stand in m_buffer: the message is released before decoding, which may throw.
        ReferenceCountUtil.Release(message);

        ToAdapterSvr_RecvProtoEvent evnt = null;
        // One read can carry several messages, so decoding repeats over the same buffer.
        do
        {
            evnt = S1ProtoDecoder.Decode(m_buffer);
            if (evnt == null)
            {
                break;
            }

            // A bodyless event ends this read's processing without being forwarded.
            if (evnt.s1cbody == null)
                break;

            // 取得连接的唯一ID
            var channel = context.Channel;
            var client_channel_dst = AdapterSvrMgr.Instance.GetVal_S1ClientTCP(channel);
            if (client_channel_dst == null)
                break; // 连接已经断开了

            // The channel's hash code is the uid for both the last-receive entry and the forwarded
            // event.
            evnt.uid = channel.GetHashCode();

            var info = new LastRecvProtoInfo();
            AdapterSvrMgr.Instance.AddToLastRecvList(evnt.uid, info);

            // 发送事件
            AdapterSvrMgr.Instance.SendRecvProtoEvent(evnt.uid, evnt);
            
        } while (evnt != null ) ;
    }

    public override void ChannelInactive(IChannelHandlerContext context)
    {
        // The null check keeps a repeated inactive call from releasing the buffer twice.
        if (m_buffer != null)
        {
            m_buffer.Release();
            m_buffer = null;
        }

        var channel = context.Channel;

        IChannel channel_dst = null;

        // An unregistered channel only has its buffer released; nothing is closed or traced.
        if (AdapterSvrMgr.Instance.ContainsKey_S1ClientTCP(channel) == true)
        {
            channel_dst = AdapterSvrMgr.Instance.GetVal_S1ClientTCP(channel);
            var count = AdapterSvrMgr.Instance.Remove_S1ClientTCP(channel);

            if (channel != null) channel.CloseAsync();
            if(channel_dst != null) channel_dst.CloseAsync();

            Common._Trace(string.Format("- S1 Client TcpTcp Count {0} (A)", count));
        }

        base.ChannelInactive(context);
    }

    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        Shell.LogInfo_Debug(LogType.Log_Other, 0, "S1ClientTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);
        base.ExceptionCaught(context, exception);
    }
}
