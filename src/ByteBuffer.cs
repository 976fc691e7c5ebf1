using System;
using System.IO;

/// <summary>
/// Little-endian reader/writer over a byte array: new ByteBuffer() to write, new
/// ByteBuffer(bytes) to read bytes from the start.
/// </summary>
public class ByteBuffer
{
    MemoryStream m_stream;
    BinaryWriter m_writer;
    BinaryReader m_reader;

    public ByteBuffer()
    {
        m_stream = new MemoryStream();
        m_writer = new BinaryWriter(m_stream);
    }

    public ByteBuffer(byte[] data)
    {
        m_stream = new MemoryStream(data);
        m_reader = new BinaryReader(m_stream);
    }

    public void WriteByte(byte v)
    {
        m_writer.Write(v);
    }

    public void WriteUShort(ushort v)
    {
        m_writer.Write(v);
    }

    public void WriteUInt(uint v)
    {
        m_writer.Write(v);
    }

    public void WriteBytes(byte[] v)
    {
        m_writer.Write(v);
    }

    public byte ReadByte()
    {
        return m_reader.ReadByte();
    }

    public ushort ReadUShort()
    {
        return m_reader.ReadUInt16();
    }

    public uint ReadUInt()
    {
        return m_reader.ReadUInt32();
    }

    public byte[] ReadBytes(int count)
    {
        return m_reader.ReadBytes(count);
    }

    /// <summary>
    /// Bytes written, or the whole array read from.
    /// </summary>
    public int GetLength()
    {
        return (int)m_stream.Length;
    }

    public byte[] ToBytes()
    {
        return m_stream.ToArray();
    }
}
