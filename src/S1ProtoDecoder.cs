/*
 * Cuts one length-prefixed S1 frame off the front of a byte buffer and returns its header and raw
 * body bytes, or null until the whole frame has arrived. It reads from backing array index 0.
 * After taking a frame it rebuilds the buffer so any remaining bytes start at index 0 again for
 * the next call.
 */
using System;

using DotNetty.Transport.Channels;
using DotNetty.Codecs;
using DotNetty.Buffers;

using NLog;

public static class S1ProtoDecoder
{
    public static ToAdapterSvr_RecvProtoEvent Decode(IByteBuffer input)
    {
        int nProtoHeaderLength = S1ProtoHeader.GetMaxSize();
        if (input.ReadableBytes < nProtoHeaderLength)
        {
            return null;
        }

        S1ProtoHeader s1CHeader = new S1ProtoHeader();
        s1CHeader.UnPack(null, new ByteBuffer(input.Array));

        // The length is widened to long before the sum, so the addition is done in 64 bits.
        long nTotalReadableLength = nProtoHeaderLength + (long)s1CHeader.dataLen;
        if (input.ReadableBytes < nTotalReadableLength)
        {
            return null;
        }

        byte[] s1CBody = null;

        Type type = S1ProtoDef.GetProtoType(s1CHeader.protoID);
        if (type != null)
        {
            s1CBody = new Byte[s1CHeader.dataLen];
            Array.Copy(input.Array, nProtoHeaderLength, s1CBody, 0, s1CHeader.dataLen);
        }
        else
        {
            s1CBody = new Byte[s1CHeader.dataLen];
            Array.Copy(input.Array, nProtoHeaderLength, s1CBody, 0, s1CHeader.dataLen);
        }

        if (input.WriterIndex == nTotalReadableLength)
        {
            input.Clear();
        }
        else
        {
            // With writer index 30 and a 20-byte frame, 10 bytes are copied out, the buffer is
            // cleared, and those 10 bytes are written back starting at index 0.
            byte[] leave = new byte[input.WriterIndex - nTotalReadableLength];
            Array.Copy(input.Array, nTotalReadableLength, leave, 0, input.WriterIndex - nTotalReadableLength);
            input.Clear();
            input.WriteBytes(leave);
        }

        ToAdapterSvr_RecvProtoEvent recvProtoEvent = new ToAdapterSvr_RecvProtoEvent();
        recvProtoEvent.s1cheader = s1CHeader;
        recvProtoEvent.s1cbody = s1CBody;
        return recvProtoEvent;
    }
}
