using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// S0 protocol ids, numbered from 1 in the order of the fields below, each with its body type
/// (null for an id whose body is passed on as raw bytes). A robot frame carries the robot
/// command id of its ProtoDef id (RobotProtoIDConvertor); a 0xF1 client frame carries the
/// ProtoDef id itself.
/// </summary>
public static class S0ProtoDef
{
	private static Dictionary<int, Type> sProtoTypeMap = new Dictionary<int, Type>();

	/// <summary>
	/// Null for an id without a body type or never registered.
	/// </summary>
	public static Type GetType(int id)
	{
		if (sProtoTypeMap.ContainsKey(id))
		{
			return sProtoTypeMap[id];
		}

		return null;
	}

	/// <summary>
	/// Must stay above the id fields, which static initialization runs in textual order.
	/// </summary>
	private static int sProtoID = 1;
	static int DefProtoType(Type type)
	{
		int nProtoID = sProtoID++;
		sProtoTypeMap[nProtoID] = type;
		return nProtoID;
	}

	public static int RobotLoginReq = DefProtoType(typeof(RobotLoginReq));
	public static int NewHeartBeat_Req = DefProtoType(typeof(newheartbeat));
	public static int MissileDataReq = DefProtoType(null);
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class RobotLoginReq
{
	public UInt32 robotIdentifier;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class newheartbeat
{
	public UInt32 robotIdentifier;
}

/// <summary>
/// S0ProtoDef id &lt;-&gt; robot command id (the protoid of V1/V3 robot frames).
/// </summary>
public static class RobotProtoIDConvertor
{
	private static readonly int[,] sPairs = new int[,]
	{
		{ S0ProtoDef.RobotLoginReq, 0x0101 },
		{ S0ProtoDef.NewHeartBeat_Req, 0x0102 },
		{ S0ProtoDef.MissileDataReq, 0x0301 },
	};

	/// <summary>
	/// 0 for an id that has no robot command id.
	/// </summary>
	public static int GetRobotCmdID(int protoDefID)
	{
		return Find(protoDefID, 0, 1);
	}

	/// <summary>
	/// 0 for an unknown robot command id; the decoders drop such frames.
	/// </summary>
	public static int GetProtoDefCmdID(int robotCmdID)
	{
		return Find(robotCmdID, 1, 0);
	}

	private static int Find(int id, int from, int to)
	{
		for (int i = 0; i < sPairs.GetLength(0); i++)
		{
			if (sPairs[i, from] == id)
			{
				return sPairs[i, to];
			}
		}
		return 0;
	}
}
