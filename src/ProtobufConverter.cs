/*
 * Wraps Google.Protobuf to turn messages into bytes and back, and reads a 16-bit proto id from a
 * packed buffer.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Collections;

public class ProtobufConverter
{
    //
    // 摘要:
    //     将一个对象序列化到二进制数组中
    // 参数:
    //   t:
    //     要序列化的对象
    public static byte[] Serialize<T>(T t) where T : Google.Protobuf.IMessage
    {
        return Google.Protobuf.MessageExtensions.ToByteArray(t);
    }

    //
    // 摘要:
    //     将一个二进制数组反序列化成一个特定类型的对象
    // 参数:
    //   data:
    //     要反序列化的二进制数组
    public static T Deserialize<T>(byte[] data) where T : class, Google.Protobuf.IMessage, new()
    {
        // The new instance is created only to reach the type's parser.
        return (new T()).Descriptor.Parser.ParseFrom(data) as T;
    }

    public static byte[] Serializes(Google.Protobuf.IMessage t)
    {
        return Google.Protobuf.MessageExtensions.ToByteArray(t);
    }

    public static object Deserialize(byte[] data, System.Type type)
    {
        return (System.Activator.CreateInstance(type) as Google.Protobuf.IMessage).Descriptor.Parser.ParseFrom(data);
    }

    /// <summary>
    /// Reads bytes 2 and 3 in BitConverter's byte order, which is little-endian on x86, so bytes 34
    /// 12 there give 0x1234; a buffer of fewer than 4 bytes throws.
    /// </summary>
    public static UInt16 GetProtoIdFromBytesPackWithLen(byte[] dataPack)
    {
        byte[] protoIdByte = new byte[2];
        Array.Copy(dataPack, 2, protoIdByte, 0, 2);
        return BitConverter.ToUInt16(protoIdByte, 0);
    }
}
