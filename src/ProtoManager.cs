/*
 * Converts structs to byte arrays and back through a temporary unmanaged buffer, gives the
 * marshalled sizes of the protocol header structs, and reads or writes bit fields inside byte,
 * UInt16 and UInt32 values. Each conversion method has its own lock, so calls to one method run
 * one at a time, while different methods can run at once. Bit positions count from the least
 * significant bit.
 */
using System;
using System.Runtime.InteropServices;
public class ProtoManager
{
    ProtoManager()
    {
    }

    static object m_singlelock = new object();
    static ProtoManager m_instance;
    /// <summary>
    /// Double-checked locking: the lock is taken only while no instance exists, and the second
    /// check stops two threads that both passed the first one from each creating an instance.
    /// </summary>
    public static ProtoManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                lock (m_singlelock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ProtoManager();
                    }
                }
            }
            return m_instance;
        }
    }

    #region override Convert函数
    static object m_lockS2B = new object();
    public static byte[] StructToBytes(object structObj)
    { // 将结构体转换为字节数组
        lock (m_lockS2B)
        {
            if (structObj == null)
            {
                return null;
            }

            // type byte[] 只是作为一个平台特定的标记
            if (structObj.GetType() == typeof(Byte[]))
            {
                return ((Byte[])structObj);
            }

            // Uses the marshalled layout size, which can differ from the managed size; the struct
            // is copied into unmanaged memory and then back out as bytes.
            int rawsize = Marshal.SizeOf(structObj);
            byte[] rawdatas = new byte[rawsize];
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(structObj, buffer, false);
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }
    }

    static object m_lockB2S = new object();
    public static object BytesToStruct(Byte[] bytes, int startIndex, System.Type type)
    {// 将字节数组转换为结构体
        lock (m_lockB2S)
        {
            int size = Marshal.SizeOf(type);
            // Returns null rather than reading past the end: an 8-byte type at startIndex 4 in a
            // 10-byte array has only 6 bytes left, so the result is null.
            if (size > (bytes.Length - startIndex))
            {
                return null;
            }

            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, startIndex, buffer, size);
            object retobj = Marshal.PtrToStructure(buffer, type);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }
    }

    static object m_lockTB2S = new object();
    /// <summary>
    /// Reads from offset 0 with no length check; a buffer shorter than T's size makes Marshal.Copy
    /// throw, and the finally block still frees the unmanaged buffer.
    /// </summary>
    public static T ByteToStructure<T>(byte[] dataBuffer)
    {
        lock (m_lockTB2S)
        {
            object obj = null;
            int rawsize = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                Marshal.Copy(dataBuffer, 0, buffer, rawsize);
                obj = Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return (T)obj;
        }
    }
    #endregion

    public static int GetPCHeaderLen()
    {
        return Marshal.SizeOf(typeof(ProtoClientHeader));
    }

    public static int GetV3HeaderLen()
    {
        return Marshal.SizeOf(typeof(ProtoV3Header));
    }

    public static int GetV1HeaderLen()
    {
        return Marshal.SizeOf(typeof(ProtoV1Header));
    }

    /// <summary>
    /// Builds a mask of bitLen ones (bitLen 3 gives 1, 3, 7), shifts the value right by bitIndex
    /// and masks it: 0xB4 with index 2 and length 3 gives 45 &amp; 7 = 5.
    /// </summary>
    public static byte GetBitValue(byte srcValue, byte bitIndex, byte bitLen)
    {
        byte a = 1;
        for (int i = 0; i < bitLen - 1; i++)
        {
            a = (byte)((a << 1) + 1);
        }

        return (byte)((srcValue >> bitIndex) & a);
    }

    /// <summary>
    /// Clears the field by ANDing with the inverted, shifted mask, then ORs in setValue shifted to
    /// bitIndex: 0xFF with value 2, index 4 and length 2 gives mask 0x30, then 0xCF after clearing,
    /// then 0xEF.
    /// </summary>
    public static void SetBitValue(ref byte srcValue, byte setValue, byte bitIndex, byte bitLen)
    {
        byte a = 1;
        for (int i = 0; i < bitLen - 1; i++)
        {
            a = (byte)((a << 1) + 1);
        }

        a = (byte)~(a << bitIndex);
        srcValue = (byte)((srcValue & a) | (setValue << bitIndex));
    }

    /// <summary>
    /// Throws when the field runs past bit 15. Shifting left by the unused top bits and masking to
    /// 16 bits drops everything above the field, then one right shift drops everything below it:
    /// 0xABCD with index 4 and length 8 gives 0xBCD0, then 0xBC.
    /// </summary>
    public static UInt16 GetBitValueFromUInt16(UInt16 srcValue, byte bitIndex, byte bitLen)
    {
        if (bitIndex + bitLen > sizeof(UInt16) * 8)
        {
            throw new Exception("GetBitValueFromUInt16: Error");
        }

        int remainBit = 16 - (bitIndex + bitLen);
        return Convert.ToUInt16((srcValue << remainBit & 0xFFFF) >> remainBit + bitIndex);
    }

    /// <summary>
    /// Uses the same clear-then-OR steps as SetBitValue, on 16 bits.
    /// </summary>
    public static void SetBitValueFromUInt16(ref UInt16 srcValue, UInt16 setValue, byte bitIndex, byte bitLen)
    {
        UInt16 a = 1;
        for (int i = 0; i < bitLen - 1; i++)
        {
            a = (UInt16)((a << 1) + 1);
        }

        a = (UInt16)~(a << bitIndex);
        srcValue = (UInt16)((srcValue & a) | (setValue << bitIndex));
    }

    /// <summary>
    /// Works like the UInt16 version on 32 bits: 0x12345678 with index 8 and length 8 shifts left
    /// by 16 to 0x56780000, then right by 24 to 0x56.
    /// </summary>
    public static UInt32 GetBitValueFromUInt32(UInt32 srcValue, byte bitIndex, byte bitLen)
    {
        if (bitIndex + bitLen > sizeof(UInt32) * 8)
        {
            throw new Exception("GetBitValueFromUInt32: Error");
        }

        int remainBit = 32 - (bitIndex + bitLen);
        return Convert.ToUInt32((srcValue << remainBit & uint.MaxValue) >> remainBit + bitIndex);
    }

    public static void SetBitValueFromUInt32(ref UInt32 srcValue, UInt32 setValue, byte bitIndex, byte bitLen)
    {
        UInt32 a = 1;
        for (int i = 0; i < bitLen - 1; i++)
        {
            a = (a << 1) + 1;
        }

        a = ~(a << bitIndex);
        srcValue = (srcValue & a) | (setValue << bitIndex);
    }
}
