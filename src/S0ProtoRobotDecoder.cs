/*
 * Parses binary robot frames from a DotNetty byte buffer in two header layouts and turns each good
 * frame into a ToAdapterSvr_RecvProtoEvent. Both methods take the same steps. They check there is
 * room for a header and read it in place from the backing array. They then check the fixed flag, a
 * CRC8 over the header, the full length, and a little-endian CRC16 trailer over header plus body,
 * before consuming the frame and marshaling the body by protocol id. A null result with the reader
 * index unchanged means more bytes are needed, while a null result after the index moved means
 * bytes were dropped and the caller should try again.
 */
using System;

using DotNetty.Transport.Channels;
using DotNetty.Codecs;
using DotNetty.Buffers;

using NLog;
using System.Runtime.InteropServices;

public static class S0ProtoRobotDecoder
{
    /// <summary>
    /// Decodes one frame in the ProtoV1Header layout; the header's pack_type chooses whether the
    /// body is a single 16-bit value or a marshaled struct.
    /// </summary>
    public static ToAdapterSvr_RecvProtoEvent DecodeV1(IByteBuffer input)
    {
        int nProtoHeaderLength = Marshal.SizeOf(typeof(ProtoV1Header));
        if (input.ReadableBytes < nProtoHeaderLength)
        {
            return null;
        }

        // The mark lets later ResetReaderIndex calls return to the frame start, and oldIndex keeps
        // that position for direct array reads, which must add ArrayOffset because the readable
        // data need not start at array index 0.
        input.MarkReaderIndex();
        int oldIndex = input.ReaderIndex;
        // The header is read straight from the backing array without moving the reader index, so a
        // rejected header consumes nothing unless a skip follows.
        ProtoV1Header s0RHeader = (ProtoV1Header)ProtoManager.BytesToStruct(input.Array, input.ArrayOffset + oldIndex, typeof(ProtoV1Header));

        if (s0RHeader.flag != ProtoFlag.DEF_FIXED_FRAME_HEADER)
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 header.flag != 0x5A "));
            // Dropping just this byte makes the next attempt look for a frame start one byte
            // later.
            input.SkipBytes(1);
            return null;
        }

        // This CRC8 covers only the first three header bytes.
        if (s0RHeader.crc8 != CRCCheck.GetCRC8(input.Array, input.ArrayOffset + oldIndex, 3))
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 CRC8 Error"));
            if (s0RHeader.version != 0) input.SkipBytes(1); // 跳过坏字节以重新对齐；版本0的帧留给DecodeV3
            return null;
        }

        // Header and CRC8 are good but the body and its 2-byte trailer have not all arrived;
        // nothing is consumed, so the same header is read again once more data comes. With datalen
        // 10 the buffer needs the header size plus 12 bytes.
        if (input.ReadableBytes < nProtoHeaderLength + s0RHeader.datalen + 2)
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 input.ReadableBytes < headerlen + header.datalen + 2"));
            return null;
        }

        // With header size H and datalen 10, the CRC16 is read at offset H+10, low byte first, and
        // the index then returns to the frame start for the comparison.
        input.ResetReaderIndex();
        input.SkipBytes(nProtoHeaderLength + s0RHeader.datalen);
        UInt16 crc = input.ReadUnsignedShortLE();
        input.ResetReaderIndex();
        if (crc != CRCCheck.GetCRC16(input.Array, input.ArrayOffset + oldIndex, nProtoHeaderLength + s0RHeader.datalen))
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 CRC16 Error"));
            if (s0RHeader.version != 0) input.SkipBytes(1); // 跳过坏字节以重新对齐；版本0的帧留给DecodeV3
            return null;
        }
        // The whole frame is consumed from here even if later checks reject it; the body is still
        // read from the array below because skipping moves only the index, not the bytes.
        input.SkipBytes(nProtoHeaderLength + s0RHeader.datalen + 2);

        Object s0RBody = null;
        // A converted id of 0 means there is no mapping, and the already consumed frame is dropped
        // without a log entry.
        s0RHeader.protoid = (UInt16)RobotProtoIDConvertor.GetProtoDefCmdID(s0RHeader.protoid);
        if (s0RHeader.protoid == 0)
        {
            return null;
        }
        if (s0RHeader.pack_type == ProtoPackType.PROTO_TYPE_FAST)
        {
            if (s0RHeader.datalen < sizeof(UInt16))
            {
                Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 header.datalen {0} too short", s0RHeader.datalen));
                return null;
            }
            // BitConverter reads the value in the host's byte order.
            s0RBody = BitConverter.ToUInt16(input.Array, input.ArrayOffset + oldIndex + nProtoHeaderLength);
        }
        else if (s0RHeader.pack_type == ProtoPackType.PROTO_TYPE_STRUCT)
        {
            Type t = S0ProtoDef.GetType(s0RHeader.protoid);
            if (t == null)
            {
                return null;
            }
            // The declared length must cover the marshaled size of the body type, so the struct is
            // filled only from this frame's body bytes.
            if (s0RHeader.datalen < Marshal.SizeOf(t))
            {
                Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 header.datalen {0} < body size {1}", s0RHeader.datalen, Marshal.SizeOf(t)));
                return null;
            }
            s0RBody = ProtoManager.BytesToStruct(input.Array, input.ArrayOffset + oldIndex + nProtoHeaderLength, t);
        }
        else
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV1 header.pack_type = {0}", s0RHeader.pack_type));
            return null;
        }

        ToAdapterSvr_RecvProtoEvent recvProtoEvent = new ToAdapterSvr_RecvProtoEvent();
        recvProtoEvent.s0rheader = s0RHeader;
        recvProtoEvent.s0rbody = s0RBody;
        recvProtoEvent.s0rptype = DecoderSelecType.V1_Decoder;
        return recvProtoEvent;
    }

    /// <summary>
    /// Decodes one frame in the ProtoV3Header layout; there is no pack_type choice, and the body is
    /// always a struct looked up by protocol id.
    /// </summary>
    public static ToAdapterSvr_RecvProtoEvent DecodeV3(IByteBuffer input)
    {
        int nProtoHeaderLength = Marshal.SizeOf(typeof(ProtoV3Header));
        if (input.ReadableBytes < nProtoHeaderLength)
        {
            return null;
        }

        input.MarkReaderIndex();
        int oldIndex = input.ReaderIndex;
        ProtoV3Header s0RHeader = (ProtoV3Header)ProtoManager.BytesToStruct(input.Array, input.ArrayOffset + oldIndex, typeof(ProtoV3Header));

        if (s0RHeader.flag != ProtoFlag.DEF_FIXED_FRAME_HEADER)
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 header.flag != 0x5A "));
            input.SkipBytes(1);
            return null;
        }

        // Here the CRC8 covers every header byte except the last.
        if (s0RHeader.crc8 != CRCCheck.GetCRC8(input.Array, input.ArrayOffset + oldIndex, nProtoHeaderLength - 1))
        {		
		    Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 CRC8 Error"));
            if (s0RHeader.version != 1) input.SkipBytes(1); // 跳过坏字节以重新对齐；版本1的帧留给DecodeV1
            return null;
        }

        if (input.ReadableBytes < nProtoHeaderLength + s0RHeader.datalen + 2)
        {
			Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 input.ReadableBytes < headerlen + header.datalen + 2"));
            return null;
        }

        input.ResetReaderIndex();
        input.SkipBytes(nProtoHeaderLength + s0RHeader.datalen);
        UInt16 crc = input.ReadUnsignedShortLE();
        input.ResetReaderIndex();
        if (crc != CRCCheck.GetCRC16(input.Array, input.ArrayOffset + oldIndex, nProtoHeaderLength + s0RHeader.datalen))
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 CRC16 Error"));
            if (s0RHeader.version != 1) input.SkipBytes(1); // 跳过坏字节以重新对齐；版本1的帧留给DecodeV1
            return null;
        }

        // The frame is consumed before its protocol id and body type are checked, so each failure
        // below drops it.
        input.SkipBytes(nProtoHeaderLength + s0RHeader.datalen + 2);
        Object s0RBody = null;
        s0RHeader.protoid = (UInt16)RobotProtoIDConvertor.GetProtoDefCmdID(s0RHeader.protoid);
        if (s0RHeader.protoid == 0)
        {
            Console.WriteLine(string.Format("[Error] DecodeV3 header.protoid == 0"));
            return null;
        }

        Type t = S0ProtoDef.GetType(s0RHeader.protoid);
        if (t == null)
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 找不到 protoid {0} 对应的 body", s0RHeader.protoid));
            return null;
        }
        if (s0RHeader.datalen < Marshal.SizeOf(t))
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, string.Format("[Error] DecodeV3 header.datalen {0} < body size {1}", s0RHeader.datalen, Marshal.SizeOf(t)));
            return null;
        }
        s0RBody = ProtoManager.BytesToStruct(input.Array, input.ArrayOffset + oldIndex + nProtoHeaderLength, t);

        ToAdapterSvr_RecvProtoEvent recvProtoEvent = new ToAdapterSvr_RecvProtoEvent();
        recvProtoEvent.s0rheader = s0RHeader;
        recvProtoEvent.s0rbody = s0RBody;
        recvProtoEvent.s0rptype = DecoderSelecType.V3_Decoder;
        return recvProtoEvent;
    }
}
