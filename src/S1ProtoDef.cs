/*
 * Gives each S1 message class a numeric ID and serializes the 12-byte frame header and the one
 * message that carries a robot frame. Static initializers run in textual order, so sProtoTypeMap
 * and sProtoID are set before the ID fields call DefProtoType, which hands out 9000, 9001 and
 * onward in declaration order and records each class for GetProtoType. UnPack takes an already
 * unpacked header, which S1ClientTransferRobotProto needs for its body length. Most message
 * classes keep the base members, which write and read nothing.
 */
using System;
using System.Collections.Generic;
 
 
public static class S1ProtoDef 
{
	/// <summary>
	/// Maps each assigned ID back to its message class; it is private and written only by
	/// DefProtoType during static initialization.
	/// </summary>
	private static Dictionary<int, Type> sProtoTypeMap = new Dictionary<int, Type>();
	/// <summary>
	/// Returns the class for an ID, or null when none was assigned: 9000 gives S1ProtoLoginReq and
	/// 8999 gives null, so callers must check before creating an instance.
	/// </summary>
	public static Type GetProtoType(int id)
	{
		if (sProtoTypeMap.ContainsKey(id))
		{
			return sProtoTypeMap[id];
		}

		return null;
	}

	/// <summary>
	/// Must stay declared above the ID fields: an ID field placed above it would get its number
	/// while sProtoID was still 0, after which this line would reset it to 9000. The same holds for
	/// sProtoTypeMap, which would still be null and make DefProtoType throw.
	/// </summary>
	private static int sProtoID = 9000;
	static int DefProtoType(Type type)
	{
		// Post-increment returns the current number and advances the counter, so every call gets
		// the next ID.
		int nProtoID = sProtoID++;
		if (sProtoTypeMap.ContainsKey(nProtoID) == false)
		{
			sProtoTypeMap[nProtoID] = type;
		}
		
		return nProtoID;
	}
	/// <summary>
	/// IDs follow line order: this first one is 9000, ID_S1ClientTransferRobotProto is 9053 and the
	/// last, ID_S1ProtoRobotHMSPushData, is 9065, all within the header's ushort protoID.
	/// Inserting, removing or reordering a line renumbers every ID after it.
	/// </summary>
	public static int ID_S1ProtoLoginReq = DefProtoType(typeof(S1ProtoLoginReq));
	public static int ID_S1ProtoLoginAck = DefProtoType(typeof(S1ProtoLoginAck));
	public static int ID_S1ProtoReLoginReq = DefProtoType(typeof(S1ProtoReLoginReq));
	public static int ID_S1ProtoReLoginAck = DefProtoType(typeof(S1ProtoReLoginAck));
	public static int ID_S1ProtoReLoginRoomNotify = DefProtoType(typeof(S1ProtoReLoginRoomNotify));
	public static int ID_S1ProtoLogoutReq = DefProtoType(typeof(S1ProtoLogoutReq));
	public static int ID_S1ProtoLogoutAck = DefProtoType(typeof(S1ProtoLogoutAck));
	public static int ID_S1ProtoLogoutNotify = DefProtoType(typeof(S1ProtoLogoutNotify));
	public static int ID_S1ProtoHeartBeatReq = DefProtoType(typeof(S1ProtoHeartBeatReq));
	public static int ID_S1ProtoHeartBeatAck = DefProtoType(typeof(S1ProtoHeartBeatAck));
	public static int ID_S1ProtoPushFeedback = DefProtoType(typeof(S1ProtoPushFeedback));
	public static int ID_S1ProtoPushFeedbackAck = DefProtoType(typeof(S1ProtoPushFeedbackAck));
	public static int ID_S1ProtoSetMetaKey = DefProtoType(typeof(S1ProtoSetMetaKey));
	public static int ID_S1ProtoSetMetaKeyAck = DefProtoType(typeof(S1ProtoSetMetaKeyAck));
	public static int ID_S1ProtoEnterRoomReq = DefProtoType(typeof(S1ProtoEnterRoomReq));
	public static int ID_S1ProtoEnterRoomAck = DefProtoType(typeof(S1ProtoEnterRoomAck));
	public static int ID_S1ProtoEnterRoomNotify = DefProtoType(typeof(S1ProtoEnterRoomNotify));
	public static int ID_S1ProtoRoomInfosNotify = DefProtoType(typeof(S1ProtoRoomInfosNotify));
	public static int ID_S1ProtoRoomStateNotify = DefProtoType(typeof(S1ProtoRoomStateNotify));
	public static int ID_S1ProtoRoomPauseNotify = DefProtoType(typeof(S1ProtoRoomPauseNotify));
	public static int ID_S1ProtoLeaveRoomReq = DefProtoType(typeof(S1ProtoLeaveRoomReq));
	public static int ID_S1ProtoLeaveRoomAck = DefProtoType(typeof(S1ProtoLeaveRoomAck));
	public static int ID_S1ProtoLeaveRoomNotify = DefProtoType(typeof(S1ProtoLeaveRoomNotify));
	public static int ID_S1ProtoSetTeamReq = DefProtoType(typeof(S1ProtoSetTeamReq));
	public static int ID_S1ProtoSetTeamAck = DefProtoType(typeof(S1ProtoSetTeamAck));
	public static int ID_S1ProtoSetTeamNotify = DefProtoType(typeof(S1ProtoSetTeamNotify));
	public static int ID_S1ProtoSetTidReq = DefProtoType(typeof(S1ProtoSetTidReq));
	public static int ID_S1ProtoSetTidAck = DefProtoType(typeof(S1ProtoSetTidAck));
	public static int ID_S1ProtoSetTidNotify = DefProtoType(typeof(S1ProtoSetTidNotify));
	public static int ID_S1ProtoSetReadyReq = DefProtoType(typeof(S1ProtoSetReadyReq));
	public static int ID_S1ProtoSetReadyAck = DefProtoType(typeof(S1ProtoSetReadyAck));
	public static int ID_S1ProtoSetReadyNotify = DefProtoType(typeof(S1ProtoSetReadyNotify));
	public static int ID_S1ProtoSetTokenReq = DefProtoType(typeof(S1ProtoSetTokenReq));
	public static int ID_S1ProtoSetTokenAck = DefProtoType(typeof(S1ProtoSetTokenAck));
	public static int ID_S1ProtoSetSvrInfoReq = DefProtoType(typeof(S1ProtoSetSvrInfoReq));
	public static int ID_S1ProtoSetSvrInfoAck = DefProtoType(typeof(S1ProtoSetSvrInfoAck));
	public static int ID_S1ProtoSetWifiInfoNotify = DefProtoType(typeof(S1ProtoSetWifiInfoNotify));
	public static int ID_S1ProtoSetLockSeatNotify = DefProtoType(typeof(S1ProtoSetLockSeatNotify));
	public static int ID_S1ProtoSetCurrMatchNotify = DefProtoType(typeof(S1ProtoSetCurrMatchNotify));
	public static int ID_S1ProtoSetTeamPlayerNumNotify = DefProtoType(typeof(S1ProtoSetTeamPlayerNumNotify));
	public static int ID_S1ProtoGMCommandReq = DefProtoType(typeof(S1ProtoGMCommandReq));
	public static int ID_S1ProtoGMCommandAck = DefProtoType(typeof(S1ProtoGMCommandAck));
	public static int ID_S1ProtoPlayerCommand_UserInput_Notify = DefProtoType(typeof(S1ProtoPlayerCommand_UserInput_Notify));
	public static int ID_S1ProtoPlayerCommand_Disconnect_Notify = DefProtoType(typeof(S1ProtoPlayerCommand_Disconnect_Notify));
	public static int ID_S1ProtoClientSyncReq = DefProtoType(typeof(S1ProtoClientSyncReq));
	public static int ID_S1ProtoClientSyncNotify = DefProtoType(typeof(S1ProtoClientSyncNotify));
	public static int ID_S1ProtoTeamInfoNotify = DefProtoType(typeof(S1ProtoTeamInfoNotify));
	public static int ID_S1ProtoTeamLogoNotify = DefProtoType(typeof(S1ProtoTeamLogoNotify));
	public static int ID_S1ProtoTeamCampNotify = DefProtoType(typeof(S1ProtoTeamCampNotify));
	public static int ID_S1ProtoSvrStateReq = DefProtoType(typeof(S1ProtoSvrStateReq));
	public static int ID_S1ProtoSvrStateAck = DefProtoType(typeof(S1ProtoSvrStateAck));
	public static int ID_S1ProtoUserStateReq = DefProtoType(typeof(S1ProtoUserStateReq));
	public static int ID_S1ProtoUserStateAck = DefProtoType(typeof(S1ProtoUserStateAck));
	public static int ID_S1ClientTransferRobotProto = DefProtoType(typeof(S1ClientTransferRobotProto));
	public static int ID_S1ProtoRobotNetworkStatusReq = DefProtoType(typeof(S1ProtoRobotNetworkStatusReq));
	public static int ID_S1ProtoRobotNetworkStatusAck = DefProtoType(typeof(S1ProtoRobotNetworkStatusAck));
	public static int ID_S1ProtoRobotSNCodesReq = DefProtoType(typeof(S1ProtoRobotSNCodesReq));
	public static int ID_S1ProtoRobotSNCodesAck = DefProtoType(typeof(S1ProtoRobotSNCodesAck));
	public static int ID_S1ProtoClientNetworkInfoNotify = DefProtoType(typeof(S1ProtoClientNetworkInfoNotify));
	public static int ID_S1ProtoRobotStudentSerialPortInfos = DefProtoType(typeof(S1ProtoRobotStudentSerialPortInfos));
	public static int ID_S1ProtoNetworkInfoNotify = DefProtoType(typeof(S1ProtoNetworkInfoNotify));
	public static int ID_S1ProtoTechnicalPauseInfoNotify = DefProtoType(typeof(S1ProtoTechnicalPauseInfoNotify));
	public static int ID_S1ProtoMarkDetectResult = DefProtoType(typeof(S1ProtoMarkDetectResult));
	public static int ID_S1ProtoMarkDetectResultAck = DefProtoType(typeof(S1ProtoMarkDetectResultAck));
	public static int ID_S1ProtoClientExceptionInfo = DefProtoType(typeof(S1ProtoClientExceptionInfo));
	public static int ID_S1ProtoRobotHMSPushData = DefProtoType(typeof(S1ProtoRobotHMSPushData));
}
/// <summary>
/// Default members serialize nothing: Pack writes no bytes, UnPack returns null rather than an
/// object, and GetSize is 0. Subclasses that carry data override all three together, as the header
/// and S1ClientTransferRobotProto do.
/// </summary>
public abstract class S1ProtoBase
{		
	public virtual void Pack(ByteBuffer buffer) 
	{
		
	}

	public virtual S1ProtoBase UnPack(S1ProtoHeader header, ByteBuffer buffer) 
	{
		return null;
		
	}

	public virtual int GetSize()
	{
		return 0;
	}
	
}

public  class  S1ProtoHeader : S1ProtoBase
{
	/// <summary>
	/// Twelve bytes in all, packed in field order: 2 for protoID, 2 for protoType, 4 for dataLen,
	/// then four single bytes. new ushort() and the others give 0, so a fresh header is all zeros.
	/// </summary>
	public ushort protoID = new ushort();
	public ushort protoType = new ushort();
	/// <summary>
	/// The body length after the header; S1ClientTransferRobotProto.UnPack reads dataLen - 2 bytes
	/// past its own ID, so for that message the value counts the two ID bytes.
	/// </summary>
	public uint dataLen = new uint();
	public byte sequenceID = new byte();
	public byte ackType = new byte();
	public byte nouse1 = new byte();
	public byte nouse2 = new byte();
	public override void Pack(ByteBuffer buffer)
	{
		buffer.WriteUShort(this.protoID);
		buffer.WriteUShort(this.protoType);
		buffer.WriteUInt(this.dataLen);
		buffer.WriteByte(this.sequenceID);
		buffer.WriteByte(this.ackType);
		buffer.WriteByte(this.nouse1);
		buffer.WriteByte(this.nouse2);
	}

	/// <summary>
	/// Reads the fields in the same order Pack writes them, fills this object and returns it rather
	/// than a new one.
	/// </summary>
	public override S1ProtoBase UnPack(S1ProtoHeader header, ByteBuffer buffer)
	{
		this.protoID = buffer.ReadUShort();
		this.protoType = buffer.ReadUShort();
		this.dataLen = buffer.ReadUInt();
		this.sequenceID = buffer.ReadByte();
		this.ackType = buffer.ReadByte();
		this.nouse1 = buffer.ReadByte();
		this.nouse2 = buffer.ReadByte();
		return this;
		
	}

	/// <summary>
	/// Fixed at 12, the sum 2 + 2 + 4 + 1 + 1 + 1 + 1; GetMaxSize gives the same number without
	/// needing an instance.
	/// </summary>
	public override int GetSize()
	{
		return 12;
	}

	public static int GetMaxSize() {
		return 12;		
	}
} 

/// <summary>
/// Messages the adapter only passes on, with no members of its own.
/// </summary>
public class S1ProtoReLoginReq : S1ProtoBase { }
/// <summary>
/// These keep S1ProtoBase's members, so GetSize is 0, Pack adds no body bytes and UnPack returns
/// null.
/// </summary>
public class S1ProtoReLoginAck : S1ProtoBase { }
public class S1ProtoReLoginRoomNotify : S1ProtoBase { }
public class S1ProtoLogoutReq : S1ProtoBase { }
public class S1ProtoLogoutAck : S1ProtoBase { }
public class S1ProtoLogoutNotify : S1ProtoBase { }
public class S1ProtoHeartBeatReq : S1ProtoBase { }
public class S1ProtoHeartBeatAck : S1ProtoBase { }
public class S1ProtoPushFeedback : S1ProtoBase { }
public class S1ProtoPushFeedbackAck : S1ProtoBase { }
public class S1ProtoSetMetaKey : S1ProtoBase { }
public class S1ProtoSetMetaKeyAck : S1ProtoBase { }
public class S1ProtoEnterRoomReq : S1ProtoBase { }
public class S1ProtoEnterRoomAck : S1ProtoBase { }
public class S1ProtoEnterRoomNotify : S1ProtoBase { }
public class S1ProtoRoomInfosNotify : S1ProtoBase { }
public class S1ProtoRoomStateNotify : S1ProtoBase { }
public class S1ProtoRoomPauseNotify : S1ProtoBase { }
public class S1ProtoLeaveRoomReq : S1ProtoBase { }
public class S1ProtoLeaveRoomAck : S1ProtoBase { }
public class S1ProtoLeaveRoomNotify : S1ProtoBase { }
public class S1ProtoSetTeamReq : S1ProtoBase { }
public class S1ProtoSetTeamAck : S1ProtoBase { }
public class S1ProtoSetTeamNotify : S1ProtoBase { }
public class S1ProtoSetTidReq : S1ProtoBase { }
public class S1ProtoSetTidAck : S1ProtoBase { }
public class S1ProtoSetTidNotify : S1ProtoBase { }
public class S1ProtoSetReadyReq : S1ProtoBase { }
public class S1ProtoSetReadyAck : S1ProtoBase { }
public class S1ProtoSetReadyNotify : S1ProtoBase { }
public class S1ProtoSetTokenReq : S1ProtoBase { }
public class S1ProtoSetTokenAck : S1ProtoBase { }
public class S1ProtoSetSvrInfoReq : S1ProtoBase { }
public class S1ProtoSetSvrInfoAck : S1ProtoBase { }
public class S1ProtoSetWifiInfoNotify : S1ProtoBase { }
public class S1ProtoSetLockSeatNotify : S1ProtoBase { }
public class S1ProtoSetCurrMatchNotify : S1ProtoBase { }
public class S1ProtoSetTeamPlayerNumNotify : S1ProtoBase { }
public class S1ProtoGMCommandReq : S1ProtoBase { }
public class S1ProtoGMCommandAck : S1ProtoBase { }
public class S1ProtoPlayerCommand_UserInput_Notify : S1ProtoBase { }
public class S1ProtoPlayerCommand_Disconnect_Notify : S1ProtoBase { }
public class S1ProtoClientSyncReq : S1ProtoBase { }
public class S1ProtoClientSyncNotify : S1ProtoBase { }
public class S1ProtoTeamInfoNotify : S1ProtoBase { }
public class S1ProtoTeamLogoNotify : S1ProtoBase { }
public class S1ProtoTeamCampNotify : S1ProtoBase { }
public class S1ProtoSvrStateReq : S1ProtoBase { }
public class S1ProtoSvrStateAck : S1ProtoBase { }
public class S1ProtoUserStateReq : S1ProtoBase { }
public class S1ProtoUserStateAck : S1ProtoBase { }
public class S1ProtoRobotNetworkStatusReq : S1ProtoBase { }
public class S1ProtoRobotNetworkStatusAck : S1ProtoBase { }
public class S1ProtoRobotSNCodesReq : S1ProtoBase { }
public class S1ProtoRobotSNCodesAck : S1ProtoBase { }
public class S1ProtoClientNetworkInfoNotify : S1ProtoBase { }
public class S1ProtoRobotStudentSerialPortInfos : S1ProtoBase { }
public class S1ProtoNetworkInfoNotify : S1ProtoBase { }
public class S1ProtoTechnicalPauseInfoNotify : S1ProtoBase { }
public class S1ProtoMarkDetectResult : S1ProtoBase { }
public class S1ProtoMarkDetectResultAck : S1ProtoBase { }
public class S1ProtoClientExceptionInfo : S1ProtoBase { }
public class S1ProtoRobotHMSPushData : S1ProtoBase { }

/// <summary>
/// Neither this class nor S1ProtoLoginAck overrides the base members, so account and resultID are
/// not written by Pack or filled by UnPack.
/// </summary>
public class S1ProtoLoginReq : S1ProtoBase
{
	public string account;
}

public class S1ProtoLoginAck : S1ProtoBase
{
	public e_LoginAck_ResultType resultID;
}

/// <summary>
/// One S0 frame between adapter and server: its S0ProtoDef id, then its body bytes (the rest of
/// the S1 body).
/// </summary>
public class S1ClientTransferRobotProto : S1ProtoBase
{
	public ushort protoid;
	/// <summary>
	/// Starts as an empty array, so GetSize on a new object gives 2; if set to null, GetSize throws
	/// NullReferenceException.
	/// </summary>
	public byte[] data = new byte[0];

	public override void Pack(ByteBuffer buffer)
	{
		buffer.WriteUShort(this.protoid);
		buffer.WriteBytes(this.data);
	}

	public override S1ProtoBase UnPack(S1ProtoHeader header, ByteBuffer buffer)
	{
		this.protoid = buffer.ReadUShort();
		// The remaining body length comes from the header: dataLen minus the 2 ID bytes, e.g.
		// dataLen 10 gives protoid and 8 data bytes. The header must be unpacked before this call.
		this.data = buffer.ReadBytes((int)header.dataLen - 2);
		return this;
	}

	/// <summary>
	/// For 8 data bytes this returns 10, and a header whose dataLen is 10 makes UnPack read 8 data
	/// bytes.
	/// </summary>
	public override int GetSize()
	{
		return 2 + this.data.Length;
	}
}
