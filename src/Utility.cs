/*
 * Small helpers for finding the local address, joining byte arrays, getting a marshalled struct
 * size, printing exceptions to the console and reading a bit field from a UInt16.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

public class Utility
{
    /// <summary>
    /// 获取本机IP地址，局域网IP
    /// </summary>
    public static IPAddress GetLocalIP() {

        // Blocks on the async DNS lookup and returns the first IPv4 address in the returned order,
        // or null when there is none.
        var task = Dns.GetHostAddressesAsync(Dns.GetHostName());
        task.Wait();
        IPAddress[] tmpIP = task.Result;
        foreach(var temp in tmpIP)
        {
            if (temp.AddressFamily == AddressFamily.InterNetwork)
            {
                return temp;
            }
        }
        return null;

    }

    /// <summary>
    /// 获取本机回环地址
    /// </summary>
    public static IPAddress GetCycleBackIP()
    {
        return IPAddress.Parse("127.0.0.1");
    }

    /// <summary>
    /// A null argument returns the other array itself, not a copy, and two nulls give null;
    /// otherwise arrays of 3 and 2 bytes give 5 bytes, with arr2 starting at offset 3.
    /// </summary>
    public static byte[] MergeByteArray(byte[] arr1, byte[] arr2)
    {
        int dataLen = 0;
        if (arr1 == null)
        {
            return arr2;
        }
        else
        {
            dataLen += arr1.Length;
        }
        if (arr2 == null)
        {
            return arr1;
        }
        else
        {
            dataLen += arr2.Length;
        }
        byte[] tmpBAdd = new byte[dataLen];
        Array.Copy(arr1, tmpBAdd, arr1.Length);
        Array.Copy(arr2, 0, tmpBAdd, arr1.Length, arr2.Length);
        return tmpBAdd;
    }

    public static int GetStructSize(Type t)
    {
        return Marshal.SizeOf(t);
    }

    /// <summary>  
    /// 处理异常  
    /// </summary>  
    /// <param name="e"></param>  
    public static void PrintException(Exception e)
    {
        if (e == null)
        {
            Shell.LogError_Debug(LogType.Log_GameProc, 0, "Exception == null");
            return;
        }

        Exception newEx = e.GetBaseException();
        if (newEx == null)
        {
            newEx = e;
        }

        if (newEx.Message != null)
        {
            Shell.LogError_Debug(LogType.Log_GameProc, 0, "错误原因 : " + newEx.Message);
        }

        if (newEx.StackTrace != null)
        {
            Shell.LogError_Debug(LogType.Log_GameProc, 0, newEx.StackTrace);
        }
    }

    /// <summary>
    /// Unlike ProtoManager.GetBitValueFromUInt16, this returns 0 instead of throwing when the field
    /// runs past bit 15; otherwise it uses the same shift left, mask and shift right steps.
    /// </summary>
    public static UInt16 BitFromUInt16(UInt16 destInt,int startIndex, int length)
    {
        if (startIndex + length > 16)
        {
            return 0;
        }
        UInt16 remainByte = Convert.ToUInt16(16 - (startIndex + length));
        return Convert.ToUInt16(((destInt << remainByte) & 0xFFFF) >> (remainByte + startIndex));
    }
}
