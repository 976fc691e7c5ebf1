using System;

public class CrashReportManager
{
    /// <summary>
    /// An exception that no thread catches is written to the log, with its stack, before the
    /// process ends.
    /// </summary>
    public static void InitCrashReport()
    {
        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            Logger.LogError("[CrashReport] Unhandled exception: " + e.ExceptionObject);
            NLog.LogManager.Flush();
        };
    }
}
