using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

public class Common
{
    [DllImport("kernel32.dll")]
    public static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Unix time: in milliseconds for type 1, in seconds for any other type.
    /// </summary>
    public static long GetCurrTimeStamp(int type)
    {
        long ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        return type == 1 ? ms : ms / 1000;
    }

    /// <summary>
    /// True when key was seen less than ms milliseconds ago. Otherwise the time is recorded for
    /// key and false is returned.
    /// </summary>
    public static bool DDOSCheck(Dictionary<long, long> limits, long key, long ms)
    {
        long now = GetCurrTimeStamp(1);
        long last;
        if (limits.TryGetValue(key, out last) && now - last < ms)
        {
            return true;
        }
        limits[key] = now;
        return false;
    }

    public static void _Trace(string msg)
    {
        Console.WriteLine(msg);
    }

    public static bool IsExistProcess(string name)
    {
        return Process.GetProcessesByName(name).Length > 0;
    }

    public static void KillProcess(string name)
    {
        foreach (Process p in Process.GetProcessesByName(name))
        {
            p.Kill();
        }
    }
}
