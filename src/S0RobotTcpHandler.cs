/*
 * Feeds TCP bytes from robot connections through the S0 frame decoders and forwards each decoded
 * event to AdapterSvrMgr. Each handler owns one accumulation buffer, created on registration and
 * released when the channel goes inactive. ChannelRead appends new data, decodes as many frames as
 * it can, then compacts the buffer. Before forwarding, the robot type and id from the frame header
 * are recorded under the channel's hash code.
 */
using System;
using System.Runtime.InteropServices;

using DotNetty.Transport.Channels;
using DotNetty.Codecs;
using DotNetty.Buffers;
using DotNetty.Common.Utilities;


public class MyChannelHandlerAdapter : ChannelHandlerAdapter
{
    /// <summary>
    /// One event loop group, created once and shared by every subclass through this static field.
    /// </summary>
    protected static MultithreadEventLoopGroup smNettyGroup = new MultithreadEventLoopGroup();
}


public class S0RobotTcpHandler : MyChannelHandlerAdapter
{
    /// <summary>
    /// Holds received bytes not yet decoded, so a frame split across reads is joined here.
    /// </summary>
    IByteBuffer m_buffer = null;
    public override void ChannelRegistered(IChannelHandlerContext context)
    {
        m_buffer = Unpooled.Buffer(1024 * 10);
    }

    public override void ChannelRead(IChannelHandlerContext context, Object message)
    {
        // Expects the pipeline to deliver IByteBuffer messages; the bytes are copied in, which is
        // why the message can be released at the end.
        m_buffer.WriteBytes((IByteBuffer)message);
        ToAdapterSvr_RecvProtoEvent recvProtoEvent = null;
        int readerIndex;

        do
        {
            readerIndex = m_buffer.ReaderIndex;
            recvProtoEvent = S0ProtoRobotDecoder.DecodeV1(m_buffer);
            if(recvProtoEvent == null)
            {
                // V3 is tried only when V1 produced no event for these bytes.
                recvProtoEvent = S0ProtoRobotDecoder.DecodeV3(m_buffer);
            }

            if (recvProtoEvent != null)
            {
                if (recvProtoEvent.s0rbody == null)
                {
                    break;
                }

                IChannel channel = context.Channel;
                // A channel unknown to the manager stops the loop; unread bytes stay in the buffer
                // for the next read.
                if (AdapterSvrMgr.Instance.GetVal_S0RobotTCP(channel) == null)
                {
                    break;
                }

                // The channel's hash code serves as the user id for both the last-received table
                // and event dispatch.
                recvProtoEvent.uid = channel.GetHashCode();

                if (recvProtoEvent.s0rptype == DecoderSelecType.V1_Decoder)
                {
                    LastRecvProtoInfo userProtoInfo = new LastRecvProtoInfo();
                    ProtoV1Header s0header = recvProtoEvent.s0rheader as ProtoV1Header;
                    userProtoInfo.robot_type = s0header.robot.type;
                    userProtoInfo.robot_id = s0header.robot.id;
                    AdapterSvrMgr.Instance.AddToLastRecvList(recvProtoEvent.uid, userProtoInfo);                    
                }
                else if (recvProtoEvent.s0rptype == DecoderSelecType.V3_Decoder)
                {
                    LastRecvProtoInfo userProtoInfo = new LastRecvProtoInfo();
                    ProtoV3Header s0header = recvProtoEvent.s0rheader as ProtoV3Header;
                    userProtoInfo.robot_type = s0header.robot.type;
                    userProtoInfo.robot_id = s0header.robot.id;
                    AdapterSvrMgr.Instance.AddToLastRecvList(recvProtoEvent.uid, userProtoInfo);
                }

                AdapterSvrMgr.Instance.SendRecvProtoEvent(recvProtoEvent.uid, recvProtoEvent);
            }
        } while (recvProtoEvent != null || m_buffer.ReaderIndex != readerIndex); // a dropped frame or skipped byte: read on
        // Dropping the consumed bytes keeps the buffer from growing with every read.
        m_buffer.DiscardReadBytes();

        // The message is not passed further down the pipeline, so this handler releases it.
        ReferenceCountUtil.Release(message);
    }

    public override void ChannelInactive(IChannelHandlerContext context)
    {
        if (m_buffer != null)
        {
            m_buffer.Release();
            m_buffer = null;
        }

        IChannel channel = context.Channel;
        if (AdapterSvrMgr.Instance.ContainsKey_S0RobotTCP(channel) == true)
        {
            AdapterSvrMgr.Instance.Disconnect_S0RobotTCP(channel);
        }
        base.ChannelInactive(context);
    }

    public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
    {
        Shell.LogInfo_Debug(LogType.Log_Other, 0, "S0RobotTcpHandler Exception -_- {0}\n{1}", exception.Message, exception.StackTrace);
        base.ExceptionCaught(context, exception);
    }
}
