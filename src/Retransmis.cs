/*
 * Tracks outgoing packets that need acknowledgement and resends them until they are acknowledged
 * or run out of retries. Save records a RetransmitUnit in an IndexObjectContainer and maps the key
 * "targetUid_seq" to its slot in seqDic. Update, run by the service's update loop, reposts the
 * stored send event after a timeout, up to three times. A stop-retransmit event removes the unit
 * by robot id and acknowledged sequence. The same object answers incoming packets with acks built
 * by EncodeAckHeader, throttled through Common.DDOSCheck, and ProtoSeqNumManager hands out
 * per-user 16-bit sequence numbers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using StackExchange.Redis;
using System.Security.Cryptography;
using DotNetty.Buffers;
using DotNetty.Common.Utilities;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Google.Protobuf;
using NLog;

#region Revocation

public class Retransmis : AdapterServiceObject
{
    private static object m_singleLock = new object();

    #region Constructor

    private static Retransmis m_instance = null;

    // in seconds
    private const float m_overtimeLimit = 1f;
    /// <summary>
    /// A unit is discarded on the first Update pass that finds it has already been retried this
    /// many times.
    /// </summary>
    private const int m_overtryCount = 3;

    /// <summary>
    /// Holds each pending RetransmitUnit; seqDic maps "uid_seq" to the unit's slot here.
    /// </summary>
    private IndexObjectContainer RetransmitsContainer;

    // DDOS 检查用的计数字典
    public Dictionary<long, long> m_ddosLimit = new Dictionary<long, long>();

    // User_Seq 用于之后做超时判定
    private Dictionary<string, int> seqDic;

    //--每条commandid的超时限制,需要自定义超时限制的协议都在此字典者
    //--没有自定义的协议使用默认超时限制
    private Dictionary<int, float> m_proto_custom_overtime_limit;

    /// <summary>
    /// 防止多个转发SVR实例化
    /// </summary>
    public static Retransmis Instance
    {
        get
        {
            // The constructor registers handlers on AdapterSvr.CurrInstance, so the first access
            // must come after an AdapterSvr has been constructed. The lock stops two threads from
            // each building an instance and registering the handlers twice.
            if (m_instance == null)
            {
                lock (m_singleLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new Retransmis();
                    }
                }
            }
            return m_instance;
        }
    }

    private Retransmis()
    {
        RetransmitsContainer = new IndexObjectContainer();
        seqDic = new Dictionary<string, int>();

        // Only the missile data request has its own timeout, 0.05 s, so it is resent far sooner
        // than the 1 s default.
        m_proto_custom_overtime_limit = new Dictionary<int, float>();
        //--超时的时间，单位 s
        m_proto_custom_overtime_limit.Add(RobotProtoIDConvertor.GetRobotCmdID(S0ProtoDef.MissileDataReq), 0.05f);

        // 停止重传事件
        AdapterSvr.CurrInstance.AddEvent((int)EventType.ToAdapterSvr_StopRetransmitEvent, new Action<ToAdapterSvr_StopRetransmitEvent>(OnStopRetransmit), false);

        // 发送重传应答事件
        AdapterSvr.CurrInstance.AddEvent((int)EventType.ToS0Robot_SendRetransmissionAckEvent, new Action<ToS0Robot_SendRetransmissionAckEvent>(OnSendRetransmitAck), false);
    }
    #endregion

    #region StopRetransmit
    private void OnStopRetransmit(ToAdapterSvr_StopRetransmitEvent ev)
    {
        // The ack body is the acknowledged sequence number. Convert.ToUInt16 throws if the value
        // is outside 0–65535 or cannot be converted.
        ProtoV1Header header = ev.recvEv.s0rheader as ProtoV1Header;
        ushort ackedSeq = Convert.ToUInt16(ev.recvEv.s0rbody);

        // Matches the unit that Save stored with targetUid equal to the ack's robot id and the
        // same sequence. An ack with no pending unit does nothing.
        InnerRemoveAt(ackedSeq, header.robot.id);
    }

    #endregion
    /// <summary>
    /// Builds an ack header for a received packet. The body is the serialised seqnum, and datalen
    /// is that body's length. A null header gives a null result and an empty body, which the caller
    /// treats as nothing to send.
    /// </summary>
    private ProtoV1Header EncodeAckHeader(in ProtoV1Header recvHeader, out byte[] bodyBuf)
    {
        if (recvHeader == null)
        {
            bodyBuf = new byte[] { };
            return null;
        }

        bodyBuf = ProtoManager.StructToBytes(recvHeader.seqnum);
        int bodyBufLen = bodyBuf.Length;

        ProtoV1Header header = new ProtoV1Header();
        header.flag = ProtoFlag.DEF_FIXED_FRAME_HEADER;
        header.datalen = (ushort)bodyBufLen;
        header.version = 0x01;
        header.pack_type = ProtoPackType.PROTO_TYPE_FAST;
        header.ack_type = 0x00;
        // seqnum and protoid are copied from the received header, so the ack names the packet it
        // answers.
        header.seqnum = recvHeader.seqnum;
        header.protoid = recvHeader.protoid;

        header.robot.type = recvHeader.robot.type;
        header.robot.id = recvHeader.robot.id;

        // 交换 sender - receiver 字段信息
        header.receiver.type = recvHeader.sender.type;
        // The original sender becomes the receiver, so the ack goes back to whoever sent the
        // packet.
        header.receiver.id = recvHeader.sender.id;
        header.receiver.sub_type = recvHeader.sender.sub_type;

        // 设置发送端信息
        header.sender.type = 0x80;
        header.sender.id = 0x00;

        return header;
    }

    #region SendRetransmitAck
    private void OnSendRetransmitAck(ToS0Robot_SendRetransmissionAckEvent ev)
    {
        if (ev == null)
        {
            return;
        }

        ProtoV1Header recvHeader = ev.recvEv.s0rheader as ProtoV1Header;
        // The key is the packet key plus the sequence: robot 7, type 2, sender type 1, sender id
        // 3, proto 16 and seq 40 give "7_2_1_3_16_40". Its string hash, cast to uint, is what
        // DDOSCheck counts, with 450 as the third argument. String hashes in .NET Core differ
        // between processes, so these counts only hold within one run.
        string key = BuildPacketKey(recvHeader) + "_" + recvHeader.seqnum;
        if (Common.DDOSCheck(m_ddosLimit, (uint)key.GetHashCode(), 450))
        {
            return;
        }

        byte[] ackBodyBuf;
        ProtoV1Header ackHeader = EncodeAckHeader(recvHeader, out ackBodyBuf);
        if (ackHeader == null || ackBodyBuf == null)
        {
            return;
        }

        // send event
        ToAdapterSvr_SendProtoEvent sendEvent = new ToAdapterSvr_SendProtoEvent();
        // The ack is sent as a fast V1 frame to the connection the packet came from, identified by
        // the received event's uid, and is posted with service id -1.
        sendEvent.uid = ev.recvEv.uid;
        sendEvent.st = SendProtoType.SENDPROTOTYPE_S0CLIENT;
        sendEvent.s0rheader = ackHeader;
        sendEvent.s0rbody = ackBodyBuf;
        sendEvent.s0rptype = DecoderSelecType.V1_Decoder;
        AdapterSvr.CurrInstance.PostEvent(-1, sendEvent);
    }
    #endregion

    #region 
    /// <summary>
    /// Records a send so it can be resent; targetUid and seq form the key that an ack must match
    /// later. Events already marked as retransmissions return at once, so a resend posted by Update
    /// does not register a second unit.
    /// </summary>
    public void Save(int targetUid, ushort seq, int cmdid, ToAdapterSvr_SendProtoEvent ev)
    {

        // semaphore: 重传冗余会自己二次封装成发送事件, 在重传冗余的一次事件派发时, 无需再次walk through重传逻辑
        if (ev.isRetransmitEvent == true)
        {
            return;
        }

        RetransmitUnit unit = new RetransmitUnit();
        unit.curStamp = System.DateTime.Now;
        unit.targetUserId = targetUid;
        unit.curSeq = seq;
        unit.protoId = cmdid;
        unit.sendProtoEvent = ev;

        InnerPush(unit);
    }

    /// <summary>
    /// On each pass, units at the retry cap are removed. Other units are reposted once the time
    /// since curStamp reaches their timeout, then get a fresh stamp and one more retry. Example
    /// with the 1 s default: sent at 0 s, resent near 1 s, 2 s and 3 s, then removed on the next
    /// pass, so a unit is resent at most three times.
    /// </summary>
    public override void Update()
    {
        foreach (RetransmitUnit item in RetransmitsContainer.GetIterator())
        {
            // if reach max retransmission... give up
            if (item.retryCount >= m_overtryCount)
            {
                InnerRemove(item);
                continue;
            }

            float timeElapsed = (float)(System.DateTime.Now - item.curStamp).TotalSeconds;

            //--查看是否存在自定义下发超时时间
            float overtimeLimit = m_overtimeLimit;
            int cmdid = item.protoId;
            // Protocols without a custom entry keep the 1 s default.
            if (m_proto_custom_overtime_limit.ContainsKey(cmdid))
            {
                overtimeLimit = m_proto_custom_overtime_limit[cmdid];
            }
            //-- 判定超时（默认 1 秒 ）
            if (timeElapsed >= overtimeLimit)
            {
                //--仅仅用来标识，当前是重传
                item.sendProtoEvent.isRetransmitEvent = true;
                // The same event object is reposted each time, so its retransmit flag stays set
                // and Save skips it on every resend.
                AdapterSvr.CurrInstance.PostEvent(-1, item.sendProtoEvent);
                // update stamp and accumulated count
                item.retryCount += 1;
                item.curStamp = System.DateTime.Now;
                Logger.LogDebug(System.String.Format("[Retransmit] Custom Parameters Retransmit Info CMDID:{0} ResendCount:{1} OverTimeLimit:{2} curtimestamp:{3}", cmdid, item.retryCount, overtimeLimit, Common.GetCurrTimeStamp(1)));
            }
        }

    }


    #endregion

    #region InnerAPI

    /// <summary>
    /// Keeps the container and seqDic in step: every pushed unit gets a key, and each removal path
    /// below drops both the slot and the key.
    /// </summary>
    void InnerPush(RetransmitUnit unit)
    {
        int index = RetransmitsContainer.Add(unit);

        string key = String.Format("{0}_{1}", unit.targetUserId, unit.curSeq);
        // Dictionary.Add throws ArgumentException if a unit with the same uid and sequence is
        // still pending.
        seqDic.Add(key, index);
    }

    void InnerRemove(RetransmitUnit unit)
    {
        // Removes by the unit's InnerIndex, which must equal the slot that Add returned in
        // InnerPush.
        RetransmitsContainer.RemoveAt(unit.InnerIndex);

        string key = String.Format("{0}_{1}", unit.targetUserId, unit.curSeq);
        seqDic.Remove(key);
    }

    /// <summary>
    /// Ack path: looks up the slot by "uid_seq"; unknown keys are ignored.
    /// </summary>
    void InnerRemoveAt(ushort srcSeq, int srcUid)
    {
        string key = String.Format("{0}_{1}", srcUid, srcSeq);
        if (!seqDic.ContainsKey(key))
        {
            return;
        }

        int index = seqDic[key];
        RetransmitsContainer.RemoveAt(index);
        seqDic.Remove(key);
    }
    #endregion

    #region 生成key

    /// <summary>
    /// The key includes protoid. BuildRedundantPacketKey leaves it out, so its key is the same for
    /// every protocol from one robot and sender.
    /// </summary>
    public string BuildPacketKey(ProtoV1Header header)
    {
        return string.Format("{0}_{1}_{2}_{3}_{4}", header.robot.id, header.robot.type, header.sender.type, header.sender.id, header.protoid);
    }

    /// <summary>
    /// V3 headers produce keys of the same shape, so a V1 packet and a V3 packet with equal fields
    /// map to the same key.
    /// </summary>
    public string BuildPacketKey(ProtoV3Header header)
    {
        return string.Format("{0}_{1}_{2}_{3}_{4}", header.robot.id, header.robot.type, header.sender.type, header.sender.id, header.protoid);
    }

    public string BuildRedundantPacketKey(ProtoV1Header header)
    {
        return string.Format("{0}_{1}_{2}_{3}", header.robot.id, header.robot.type, header.sender.type, header.sender.id);
    }

    public string BuildRedundantPacketKey(ProtoV3Header header)
    {
        return string.Format("{0}_{1}_{2}_{3}", header.robot.id, header.robot.type, header.sender.type, header.sender.id);
    }
    #endregion
}

#endregion

#region Retransmit Unit
/// <summary>
/// One pending send: curStamp and retryCount drive Update's timeout and retry cap, and targetUserId
/// with curSeq forms the seqDic key.
/// </summary>
public class RetransmitUnit : IIndexData
{
    // index in container
    private int innerIndex;

    public DateTime curStamp;
    public int retryCount;

    public int targetUserId;
    public int protoId;
    public ushort curSeq;

    // adapter server send protocol event
    public ToAdapterSvr_SendProtoEvent sendProtoEvent;

    #region IUnitData
    public int InnerIndex
    {
        get { return innerIndex; }
        set { innerIndex = value; }
    }
    #endregion
}
#endregion

#region ProtoSeqNumManager
internal class ProtoSeqNumManager
{
    private static object m_singleLock = new object();

    private static ProtoSeqNumManager m_instance = null;

    private Dictionary<int, UInt16> DeviceSeqNum = new Dictionary<int, UInt16>();

    private ProtoSeqNumManager()
    {

    }
    /// <summary>
    /// 防止多个转发SVR实例化
    /// </summary>
    public static ProtoSeqNumManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                lock (m_singleLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new ProtoSeqNumManager();
                    }
                }
            }
            return m_instance;
        }
    }

    /// <summary>
    /// The first call for a user returns 1, and later calls return 2, 3 and so on. After 65535, the
    /// unchecked increment wraps to 0.
    /// </summary>
    public UInt16 GetSeqNum(int userid)
    {
        if (DeviceSeqNum.ContainsKey(userid))
        {
            DeviceSeqNum[userid]++;
        }
        else
        {
            DeviceSeqNum.Add(userid, 1);
        }
        return DeviceSeqNum[userid];
    }

    /// <summary>
    /// Reads the current value without advancing it, and returns 0 for a user who has not been
    /// issued a sequence.
    /// </summary>
    public UInt16 PrintSeqNum(int userid)
    {
        if (DeviceSeqNum.ContainsKey(userid))
        {
            return DeviceSeqNum[userid];
        }

        return 0;
    }
}

#endregion
