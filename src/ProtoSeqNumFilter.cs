/*
 * Decides whether a received 16-bit sequence number is new. One bit per possible value marks what
 * has been seen, and comparisons wrap around, so RecordSequence returns false only for a repeat.
 */
using System;
using System.Collections;


/// <summary>
/// 协议包序号管理器
/// </summary>
public class ProtoSeqNumFilter 
{
    const int BitArraySize = 65536;

    BitArray bitArray;
    UInt16 newestSeq;
    bool isInUse;

    public UInt16 NSeq
    {
        get { return newestSeq; }
    }

    public ProtoSeqNumFilter()
    {
        bitArray = new BitArray(BitArraySize);
        newestSeq = 0;
        isInUse = false;
    }

    public bool RecordSequence(UInt16 recvSeq)
    {
        if (IsNewerSequence(newestSeq, recvSeq))
        {
            UInt16 lastSeq = newestSeq;
            newestSeq = recvSeq;
            bitArray[recvSeq] = true;
            if (isInUse)
            {
                // Gap modulo 65536: newest 10 then 13 gives 3 and clears bits 11 and 12, so those
                // can still be accepted if they arrive late. The first newer value after
                // construction or Reset clears nothing.
                int offset = ((recvSeq - lastSeq) + BitArraySize)% BitArraySize;
                if (offset > 1)
                {
                    for (int i = 1; i < offset; i++)
                    {
                        bitArray[(lastSeq + i) % BitArraySize] = false;
                    }
                }
            }
            else
            {
                isInUse = true;
            }
            return true;
        }

        if (!bitArray[recvSeq])
        {
            bitArray[recvSeq] = true;
            return true;
        }

        return false;
    }

    public bool IsNewerSequence(UInt16 seq1, UInt16 seq2)//seq2 是否在seq1之后
    {
        // Wraparound compare: 65535 then 0 gives (Int16)65535 = -1, so 0 counts as newer; equal
        // values are not newer.
        return (Int16)(seq1 - seq2) < 0;
    }

    public void Reset()
    {
        bitArray.SetAll(false);
        newestSeq = 0;
        isInUse = false;
    }
}
