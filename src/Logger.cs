/// <summary>
/// File log of the server, written through NLog (targets in NLog.config beside the program).
/// </summary>
public static class Logger
{
    private static readonly NLog.Logger m_logger = NLog.LogManager.GetLogger("AdapterSvrS0");

    public static void LogInfo(string msg)
    {
        m_logger.Info(msg);
    }

    public static void LogError(string msg)
    {
        m_logger.Error(msg);
    }

    public static void LogDebug(string msg)
    {
        m_logger.Debug(msg);
    }
}
