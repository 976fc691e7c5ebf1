/*
 * Maps the log mode display labels to LogMode values; TypeDic reads TxtArray, so TxtArray must
 * stay declared first, because static initializers run in text order.
 */
using System.Collections.Generic;

public class LogModeDescription
{
    /// 类型数组
    public static string[] TxtArray = { "调试", "比赛", "所有" };

    /// 类型字典,输出时用到
    public static Dictionary<string, LogMode> TypeDic = new Dictionary<string, LogMode>
    {
        {TxtArray[0],LogMode.Log_DebugMode},
        {TxtArray[1],LogMode.Log_GameMode},
        {TxtArray[2],LogMode.Log_AllMode}
    };
}

public enum LogMode
{
    Log_DebugMode,
    Log_GameMode,
    Log_AllMode
}
