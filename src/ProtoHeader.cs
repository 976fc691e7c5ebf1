using System;
using System.Runtime.InteropServices;

public class ProtoFlag
{
    public const byte DEF_FIXED_FRAME_HEADER = 0x5A;
}

/// <summary>
/// pack_type of a V1 frame: a struct body, or an ack whose body is the acked seqnum (UInt16).
/// </summary>
public class ProtoPackType
{
    public const byte PROTO_TYPE_STRUCT = 0;
    public const byte PROTO_TYPE_FAST = 1;
}

/// <summary>
/// Toward the visitor (robot or client) or toward the match server.
/// </summary>
public enum SendProtoType
{
    SENDPROTOTYPE_S0CLIENT = 0,
    SENDPROTOTYPE_S1SERVER = 1,
}

public enum DecoderSelecType
{
    V1_Decoder,
    V3_Decoder,
}

public enum e_LoginAck_ResultType
{
    Success = 0,
    Failed = 1,
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ProtoRobotInfo
{
    public byte type;
    public byte id;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ProtoDeviceInfo
{
    public byte type;
    public byte id;
    public byte sub_type;
}

/// <summary>
/// The start of both robot frame headers: 0x5A, then a UInt16 with datalen in its low 12 bits
/// and the version (V3: 0, V1: 1) in its high 4 bits. A CRC16 trails the body.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class ProtoRobotHeader
{
    public byte flag;
    public UInt16 len_ver;

    public UInt16 datalen
    {
        get { return ProtoManager.GetBitValueFromUInt16(len_ver, 0, 12); }
        set { ProtoManager.SetBitValueFromUInt16(ref len_ver, value, 0, 12); }
    }

    public UInt16 version
    {
        get { return ProtoManager.GetBitValueFromUInt16(len_ver, 12, 4); }
        set { ProtoManager.SetBitValueFromUInt16(ref len_ver, value, 12, 4); }
    }
}

/// <summary>
/// V1 robot frame header (18 bytes): crc8 over bytes 0-2 follows the datalen/version UInt16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class ProtoV1Header : ProtoRobotHeader
{
    public byte crc8;
    public byte pack_type;
    public byte ack_type;
    public UInt16 seqnum;
    public ProtoRobotInfo robot;
    public ProtoDeviceInfo sender;
    public ProtoDeviceInfo receiver;
    public UInt16 protoid;
}

/// <summary>
/// V3 robot frame header (14 bytes): crc8 is the last byte, over all the bytes before it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class ProtoV3Header : ProtoRobotHeader
{
    public UInt16 seqnum;
    public ProtoRobotInfo robot;
    public ProtoRobotInfo sender;
    public ProtoRobotInfo receiver;
    public UInt16 protoid;
    public byte crc8;
}

/// <summary>
/// S0 client frame header (7 bytes), prefix 0xF1, followed by datalen bytes of body.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class ProtoClientHeader
{
    public byte prefix;
    public byte receiver_id;
    public byte sender_id;
    public UInt16 protoid;
    public UInt16 datalen;
}

public class CRCCheck
{
    /// <summary>
    /// CRC-8/MAXIM-DOW: polynomial 0x31 reflected (0x8C), init 0x00, no final xor.
    /// </summary>
    public static byte GetCRC8(byte[] bytes, int offset, int len)
    {
        byte crc = 0x00;
        for (int i = offset; i < offset + len; i++)
        {
            crc ^= bytes[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
            }
        }
        return crc;
    }

    /// <summary>
    /// CRC-16/MODBUS: polynomial 0x8005 reflected (0xA001), init 0xFFFF, no final xor.
    /// </summary>
    public static UInt16 GetCRC16(byte[] bytes, int offset, int len)
    {
        UInt16 crc = 0xFFFF;
        for (int i = offset; i < offset + len; i++)
        {
            crc ^= bytes[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (UInt16)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
        }
        return crc;
    }
}
