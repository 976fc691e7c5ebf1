/*
 * Pairs each LogType with its display label; Shell indexes TxtArray by the enum's numeric value,
 * so the array order must follow the enum order.
 */
using System.Collections.Generic;

public class LogTypeDescription
{
    /// 类型数组
    public static string[] TxtArray = { "机器人", "场地设备", "客户端", "比赛进程", "其他" };

    /// 类型字典,输出时用到
    public static Dictionary<string, LogType> TypeDic = new Dictionary<string, LogType>
    {
        {TxtArray[0],LogType.Log_Robot},
        {TxtArray[1],LogType.Log_Env},
        {TxtArray[2],LogType.Log_Client},
        {TxtArray[3],LogType.Log_GameProc},
        {TxtArray[4],LogType.Log_Other}
    };
}

/// <summary>
/// Each member's position is its index into TxtArray, so Log_Env is 1 and prints with the second
/// label.
/// </summary>
public enum LogType
{
    Log_Robot,
    Log_Env,
    Log_Client,
    Log_GameProc,
    Log_Other
}
