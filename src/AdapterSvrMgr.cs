/*
 * Keeps one registry of protocol translators keyed by uid, plus tables that map accepted channels
 * or remote endpoints to their peer channels, and drives both from the service's update loop. The
 * handlers registered in Init add, remove and feed translators. They also turn send requests into
 * framed byte buffers. The Send helpers only fill such a request and post it back as an event, so
 * all framing and writing happens in ToAdapterSvr_OnSendProto. Each Update ticks every translator
 * and then runs the timers; the debug timer gates a command file, a link check and a count log.
 * Init must run first because it creates the network handler used for Redis forwarding.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using System.Net;

using DotNetty.Buffers;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using Newtonsoft.Json;

public class AdapterSvrMgr : AdapterServiceObject
{
    // ---------------------------------------------------------------------------------------
    public const Int32 S0_TCP_PORT_CLIENT = 15862;  //本机监听port
    public const Int32 S0_UDP_PORT_CLIENT = 15863;
    public const Int32 S0_TCP_PORT_ROBOT = 15861;
    public const Int32 S0_UDPWifi_PORT_ROBOT = 62101;
    public const Int32 S0_UDPVideo_PORT_ROBOT = 62102;

    public const Int32 S1_TCP_PORT_CLIENT = 64998;
    public const Int32 S1_UDP_PORT_CLIENT = 64999;

    //服务器IP和port
    public const String SERVER_IP = "127.0.0.1";
    public const Int32 S1_TCP_PORT_SERVER = 54998;
    /// <summary>
    /// Together with SERVER_IP, this port is the fixed destination of every datagram that
    /// ToAdapterSvr_OnSendProto writes to a translator's server "udp" channel, whatever that
    /// channel's own remote is.
    /// </summary>
    public const Int32 S1_UDP_PORT_SERVER = 54999;

    // 保持非阻塞UDP V0
    public IChannel m_S1ClientUDP_ServerChannel = null;
    /// <summary>
    /// Both shared UDP server channels start null and are assigned outside this class;
    /// ToAdapterSvr_OnSendProto writes S1 and S0 client datagrams through them for each visitor UDP
    /// endpoint, so they must be set before any client-bound send reaches that loop.
    /// </summary>
    public IChannel m_S0ClientUDP_ServerChannel = null;

    /// <summary>
    /// The period passed to m_timer_debug; each time that timer fires, UpdateTimers runs
    /// DoCommandFromFile, CheckLinks and DebugInfo in that order.
    /// </summary>
    private const float TIMER_DEBUG = 1.0f;

    // ---------------------------------------------------------------------------------------

    #region 类工厂
    private static AdapterSvrMgr s_instance = null;

    /// <summary>
    /// The constructor is private, so this property is the only way to obtain the manager; the
    /// instance is created on first access and reused afterwards.
    /// </summary>
    public static AdapterSvrMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new AdapterSvrMgr();
            }
            return s_instance;
        }
    }
    #endregion

    /// <summary>
    /// Maps a protocol id to a service id; ToAdapterSvr_OnRegisterEventSvcID keeps the first
    /// mapping for each id, and GetEventServiceID returns -1 for ids never registered.
    /// </summary>
    public Dictionary<Int32, Int32> m_evmapArr = new Dictionary<int, int>();
    /// <summary>
    /// Created by Init; the Redis publish and set handlers call it directly, so those events must
    /// not arrive before Init has run.
    /// </summary>
    public NetworkingInitHandler m_network_handler = null;


    /// <summary>
    /// Holds the robot-facing UDP server channel for each visitor UDP channel name; the constructor
    /// seeds both names with null so the indexer in ToAdapterSvr_OnSendProto finds the key, and a
    /// null value makes that name's robot frame be skipped.
    /// </summary>
    public Dictionary<String, IChannel> m_S0RobotUDP_ServerChannels = new Dictionary<String, IChannel>();


    /// <summary>
    /// TCP session tables map an accepted channel to its peer channel; the UDP tables below map a
    /// remote endpoint to a channel. The Add, Remove, GetVal, GetKey, Count and Disconnect families
    /// further down are the only code shown that reads or writes them.
    /// </summary>
    private ConcurrentDictionary<IChannel, IChannel> m_S0ClientTCPSessions = new ConcurrentDictionary<IChannel, IChannel>();
    private ConcurrentDictionary<EndPoint, IChannel> m_S0ClientUDPSessions = new ConcurrentDictionary<EndPoint, IChannel>();

    private ConcurrentDictionary<IChannel, IChannel> m_S0RobotTCPSessions = new ConcurrentDictionary<IChannel, IChannel>();
    private ConcurrentDictionary<EndPoint, IChannel> m_S0RobotUDPSessions_wifi = new ConcurrentDictionary<System.Net.EndPoint, IChannel>();                 // 机器人UDP连接上线后回连地址，包括ip和端口号
    private ConcurrentDictionary<EndPoint, IChannel> m_S0RobotUDPSessions_video = new ConcurrentDictionary<System.Net.EndPoint, IChannel>();
    private ConcurrentDictionary<EndPoint, IChannel> m_S0RobotUDPSessions_uwb = new ConcurrentDictionary<System.Net.EndPoint, IChannel>();

    private ConcurrentDictionary<IChannel, IChannel> m_S1ClientTCPSessions = new ConcurrentDictionary<IChannel, IChannel>();
    private ConcurrentDictionary<EndPoint, IChannel> m_S1ClientUDPSessions = new ConcurrentDictionary<EndPoint, IChannel>();

    /// <summary>
    /// One queue per sender while that sender is warming up; SendRecvProtoEvent parks received
    /// events here instead of posting them, and the timer set by AddToWarmList replays and drops
    /// the queue.
    /// </summary>
    private ConcurrentDictionary<long, ConcurrentQueue<BaseEvent>> m_WarmUps = new ConcurrentDictionary<long, ConcurrentQueue<BaseEvent>>();
    /// <summary>
    /// Latest LastRecvProtoInfo per uid; SendS0RobotProto reads it to fill robot id and type in
    /// outgoing robot headers.
    /// </summary>
    private ConcurrentDictionary<long, LastRecvProtoInfo> m_LastRecv = new ConcurrentDictionary<long, LastRecvProtoInfo>();

    /// <summary>
    /// The live translators, keyed by each translator's m_data.m_uid; every getTranslator_From
    /// lookup and every Update pass walks this map.
    /// </summary>
    private ConcurrentDictionary<long, Translator> m_translators = new ConcurrentDictionary<long, Translator>();

    private Timerr m_timer_debug = new Timerr();
    /// <summary>
    /// Runs the one-shot warm-up flush timers added by AddToWarmList; it is updated every frame,
    /// not only when the debug timer fires.
    /// </summary>
    private TimerMgrShared m_timer_mgr = new TimerMgrShared();


    private AdapterSvrMgr() : base()
    {
        // Seeding both keys here means the lookup by name in ToAdapterSvr_OnSendProto only needs
        // to test for null, not for a missing key.
        m_S0RobotUDP_ServerChannels.Add("udp_wifi", null);
        m_S0RobotUDP_ServerChannels.Add("udp_video", null);

        m_timer_debug.Init(TIMER_DEBUG, -1L);
    }

    /// <summary>
    /// Event handlers are registered first, then networking is created, then both config files are
    /// loaded; the send path reads AdapterSvrS0Config.SendRobotWifiAdditionalPackages, so robot
    /// sends depend on this load having happened.
    /// </summary>
    public void Init()
    {
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_S2A_RegisterEventSvcID, new Action<ToAdapterSvr_RegisterEventSvcID_Event>(ToAdapterSvr_OnRegisterEventSvcID), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_S2A_RecvProto, new Action<ToAdapterSvr_RecvProtoEvent>(ToAdapterSvr_OnRecvProto), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_S2A_SendProto, new Action<ToAdapterSvr_SendProtoEvent>(ToAdapterSvr_OnSendProto), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_S2A_AddTranslator, new Action<ToAdapterSvr_AddTranslatorEvent>(ToAdapterSvr_OnAddTranslator), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_S2A_DelTranslator, new Action<ToAdapterSvr_DelTranslatorEvent>(ToAdapterSvr_OnDelTranslator), false);

        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_D2A_RedisPublish, new Action<ToGateSvr_RedisPublishEvent>(ToAdapterSvr_OnRedisPublish), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_D2A_RedisSet, new Action<ToGateSvr_RedisSetEvent>(ToAdapterSvr_OnRedisSet), false);
        AdapterSvr.CurrInstance.AddEvent((int)EventId.EventId_ALLToALL_QuitThread, new Action<ToAllSvr_QuitThread_Event>(ToAllSvr_OnQuitThread), false);

        // 初始化网络
        m_network_handler = new NetworkingInitHandler();
        m_network_handler.InitNetworking();
        RobotLoginConfig.LoadConfig("./Config/GateStandardRobotType.csv");
        AdapterSvrS0Config.LoadConfig("AdapterSvrS0Config.xml");
    }

    /// <summary>
    /// Translators are updated before timers, so packets enqueued by ToAdapterSvr_OnRecvProto are
    /// processed in the same frame before CheckLinks looks at their timestamps.
    /// </summary>
    public override void Update()
    {
        UpdateTranslators();
        UpdateTimers();
    }

    private void UpdateTranslators()
    {
        // Copying the values first makes the loop run over a fixed set even if a translator's
        // Update adds or removes entries in m_translators.
        List<Translator> translators = new List<Translator>();
        foreach (var item in m_translators)
        {
            translators.Add(item.Value);
        }

        foreach (var item in translators)
        {
            item.Update();
        }
    }

    private void UpdateTimers()
    {
        // The timer advances by the service's frame delta; Reset(false) re-arms it after each
        // firing so the three checks repeat once per TIMER_DEBUG period.
        m_timer_debug.Tick(AdapterSvr.CurrInstance.DeltaTime);
        if (m_timer_debug.isActive())
        {
            m_timer_debug.Reset(false);
            DoCommandFromFile();
            CheckLinks();
            DebugInfo();
        }

        m_timer_mgr.Update();
    }

    /// <summary>
    /// The file is read from the current working directory; deleting it right after reading means
    /// each batch of commands runs once, even though this check repeats on every debug tick.
    /// </summary>
    private void DoCommandFromFile()
    {
        var cmdFile = "command.txt";
        if (!File.Exists(cmdFile))
        {
            return;
        }
        string[] lines = File.ReadAllLines(cmdFile);
        File.Delete(cmdFile);
        DoCommands(lines);
    }

    /// <summary>
    /// Formats each pair as "[key: value] " with a trailing space, so {1:5, 2:9} becomes "[1: 5]
    /// [2: 9] "; an empty dictionary gives an empty string and null gives "null".
    /// </summary>
    private string DictionaryToString<TKey, TValue>(ConcurrentDictionary<TKey, TValue> dictionary)
    {
        if (dictionary == null) return "null";
        string kvs = "";
        foreach (var kv in dictionary)
        {
            kvs = kvs + string.Format(@"[{0}: {1}] ", kv.Key, kv.Value);
        }
        return kvs;
    }

    /// <summary>
    /// Snapshots the translators and, for each, compares the newest visitor-side and server-side
    /// receive times with now. Any exception, such as a translator that is not a TranslatorVistor
    /// or an empty timestamp dictionary, is caught per translator, so one failure does not stop the
    /// others from being checked.
    /// </summary>
    private void CheckLinks()
    {
        List<Translator> needClose = new List<Translator>();

        foreach (var item in m_translators)
        {
            needClose.Add(item.Value);
        }

        foreach (var item in needClose)
        {
            try
            {
                var translate = (TranslatorVistor)item;

                // The thresholds below are in this timestamp's unit; the 30s note on 30000 marks
                // it as milliseconds.
                long curr_time = Common.GetCurrTimeStamp(1);
                // Aggregate keeps the entry with the larger timestamp, so only the newest receive
                // across all channels matters; on a tie it keeps the right-hand entry. An empty
                // dictionary throws here and lands in the catch below.
                var vistor_last_recv = translate.m_data.m_vistor_timestamps.Aggregate((l, r) => l.Value > r.Value ? l : r);
                var server_last_recv = translate.m_data.m_server_timestamps.Aggregate((l, r) => l.Value > r.Value ? l : r);

                long diff_vistor = curr_time - vistor_last_recv.Value;
                long diff_server = curr_time - server_last_recv.Value;

                byte s0id = item.m_data.m_s0_id;
                string console_info = $"{s0id}*{Directory.GetCurrentDirectory()}";
                //30s
                if (diff_vistor > 30000L && diff_server > 30000L)
                {
                    var eTDel = new ToAdapterSvr_DelTranslatorEvent();
                    eTDel.uid = translate.m_data.m_uid;
                    PostEvent(-1, eTDel);
                }
                else if (diff_vistor < 3000L && diff_server > 40000L && s0id > 0)
                {
                    // The marker file is overwritten with "<s0id>*<working directory>" each time,
                    // while the detail file below gets a new name per second from the timestamp.
                    File.WriteAllText("c:\\rmdata\\AdapterNeedReset.txt", console_info);

                    string time_now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    string fullpath = @"c:\rmdata\AdapterNeedReset_Detail_" + time_now + ".txt";

                    string info = $"m_uid: {item.m_data.m_uid}\n" +
                                     $"m_ip_hash: {item.m_data.m_ip_hash}\n" +
                                     $"m_mac_hash: {item.m_data.m_mac_hash}\n" +
                                     $"m_s0_id: {item.m_data.m_s0_id}\n" +
                                     $"m_s0_type: {item.m_data.m_s0_type}\n" +
                                     $"m_login_req: {item.m_data.m_login_req}\n" +
                                     $"m_login_ack: {item.m_data.m_login_ack}\n" +
                                     $"m_vistor_timestamps: {DictionaryToString(item.m_data.m_vistor_timestamps)}\n" +
                                     $"m_server_timestamps: {DictionaryToString(item.m_data.m_server_timestamps)}\n" +
                                     "";
                    Logger.LogError("[Adapter_Reset_Info] " + info);
                    // If this robot translator has no server "tcp" channel, reading LocalAddress
                    // throws, the catch logs it, and the detail file below is not written for that
                    // tick.
                    if (item is S0RobotTranslator)
                    {
                        string robot_detail = $"m_uid: {item.m_data.m_uid} " +
                                    $"m_ip_hash: {item.m_data.m_ip_hash} " +
                                    $"m_mac_hash: {item.m_data.m_mac_hash} " +
                                    $"m_s0_id: {item.m_data.m_s0_id} " +
                                    $"channel_server_local_ip:{item.m_data.GetServerChannel("tcp").LocalAddress}";
                        Logger.LogError("[Adapter_Reset_Channel_Info] " + robot_detail);
                    }
                    File.WriteAllText(fullpath, info);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CheckLinks error : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Counts translators by concrete type and logs the counts with an estimated frame rate from
    /// the last frame delta.
    /// </summary>
    private void DebugInfo()
    {
        int[] cnt_types = new int[4] { 0, 0, 0, 0 };
        foreach (var translator in m_translators.Values)
        {
            if (translator is S0RobotTranslator)
            {
                cnt_types[0] += 1;
            }
            else if (translator is S0ClientTranslator)
            {
                cnt_types[1] += 1;
            }
            else if (translator is S1ClientTranslator)
            {
                cnt_types[2] += 1;
            }
            else
            {
                cnt_types[3] += 1;
            }
        }

        float delta = AdapterSvr.CurrInstance.DeltaTime;
        // A zero delta would divide by zero, so it is replaced by 0.01, which reports 100 FPS; a
        // delta of 0.02 reports 50.
        if (Math.Abs(delta) <= float.Epsilon)
        {
            delta = 0.01f;
        }
        int FPS = (int)Math.Floor(1.0f / delta);
        Logger.LogInfo(string.Format("Translator count {0} : S0Robot[{1}] S0Client[{2}] S1Client[{3}] UnKnown[{4}] Fps:{5}", m_translators.Count, cnt_types[0], cnt_types[1], cnt_types[2], cnt_types[3], FPS));
    }

    /// <summary>
    /// Each line is matched with Contains, so any line holding "close_one" or "dump_one" counts,
    /// and a line holding both only closes. The id must be the second space-separated token: a
    /// double space leaves an empty token, TryParse fails and nothing happens.
    /// </summary>
    private void DoCommands(string[] cmds)
    {
        Translator GetTranslatorFromCmd(string command)
        {
            string[] ss = command.Split(' ');
            if (ss.Length < 2)
            {
                return null;
            }
            // A non-numeric id or one above 255 names no translator.
            byte s0id;
            if (!byte.TryParse(ss[1], out s0id))
            {
                return null;
            }
            // Returns the first translator found with that s0 id; if several share it, which one
            // is chosen depends on enumeration order.
            return getTranslator_From_S0Id(s0id);
        }

        for (int i = 0; i < cmds.Length; i++)
        {
            //close one
            if (cmds[i].Contains("close_one"))
            {
                var translate = GetTranslatorFromCmd(cmds[i]);
                if (translate != null)
                {
                    var eTDel = new ToAdapterSvr_DelTranslatorEvent();
                    eTDel.uid = translate.m_data.m_uid;
                    // Closing goes through the same delete event as CheckLinks, so Release and
                    // removal happen in ToAdapterSvr_OnDelTranslator.
                    PostEvent(-1, eTDel);
                }
            }
            else if(cmds[i].Contains("dump_one"))
            {
                var translate = GetTranslatorFromCmd(cmds[i]);
                if (translate != null)
                {
                    // Serializes the whole translator object graph with default Json.NET settings;
                    // the dump is appended, so repeated dump commands accumulate in dump_info.txt.
                    string jsonT = Newtonsoft.Json.JsonConvert.SerializeObject(translate, Newtonsoft.Json.Formatting.Indented);

                    using (var sw = new StreamWriter("dump_info.txt", true))
                    {
                        sw.WriteLine(jsonT);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only builds the header and posts a send request; datalen is left unset here because
    /// ToAdapterSvr_OnSendProto computes it from the serialized body.
    /// </summary>
    public void SendS0ClientProto(Translator u, int protoID, object proto, SendProtoType st)
    {
        ProtoClientHeader pch_header = new ProtoClientHeader();
        pch_header.prefix = 0xF1;
        pch_header.receiver_id = 0;
        pch_header.sender_id = 0;
        pch_header.protoid = (ushort)protoID;

        ToAdapterSvr_SendProtoEvent eventData = new ToAdapterSvr_SendProtoEvent();
        eventData.uid = u.m_data.m_uid;
        eventData.st = st;
        eventData.s0cheader = pch_header;
        eventData.s0cbody = proto;

        AdapterSvr.CurrInstance.PostEvent(-1, eventData);
    }

    /// <summary>
    /// A uid with no AddToLastRecvList entry gets null here, and __SendS0RobotProto dereferences it
    /// while filling the header, so a receive must have been recorded for this translator first.
    /// </summary>
    public void SendS0RobotProto(Translator u, int protoID, object proto, SendProtoType st, DecoderSelecType pt = DecoderSelecType.V1_Decoder, byte ack_type = 0x01, byte receiver_type = 0x01, byte receiver_id = 0x00)
    {
        LastRecvProtoInfo lastInfo = GetLastRecv(u.m_data.m_uid);
        __SendS0RobotProto(u, protoID, proto, lastInfo, st, pt, ack_type, receiver_type, receiver_id);
    }

    /// <summary>
    /// Builds a V1 or V3 robot header from the caller's lastInfo and posts it; any other decoder
    /// type posts nothing. datalen and crc8 stay zero here and are filled in
    /// ToAdapterSvr_OnSendProto, so the header object must not be sent by any other path.
    /// </summary>
    public void __SendS0RobotProto(Translator u, int protoID, object proto, LastRecvProtoInfo lastInfo, SendProtoType st, DecoderSelecType pt = DecoderSelecType.V1_Decoder, byte ack_type = 0x01, byte receiver_type = 0x01, byte receiver_id = 0x00)
    {
        if (pt == DecoderSelecType.V1_Decoder)
        {
            // 无论外面传什么，V1协议强制更正发送者发送者ID
            ProtoV1Header v1_header = new ProtoV1Header();

            v1_header.flag = ProtoFlag.DEF_FIXED_FRAME_HEADER;
            v1_header.version = 1;
            v1_header.ack_type = ack_type;
            v1_header.robot.id = lastInfo.robot_id;
            v1_header.robot.type = lastInfo.robot_type;
            // Each call takes the next sequence number for this robot id, so building a header
            // consumes a number even if the send is later skipped.
            v1_header.seqnum = ProtoSeqNumManager.Instance.GetSeqNum(lastInfo.robot_id);
            v1_header.receiver.type = receiver_type;
            v1_header.receiver.id = receiver_id;
            v1_header.sender.type = 0x80;
            v1_header.sender.id = 0x00;
            v1_header.crc8 = 0x00;
            // Converts the internal protocol id to the robot command id and truncates it to 16
            // bits.
            v1_header.protoid = (ushort)RobotProtoIDConvertor.GetRobotCmdID(protoID);

            var eventData = new ToAdapterSvr_SendProtoEvent();
            eventData.uid = u.m_data.m_uid;
            eventData.st = st;
            eventData.s0rheader = v1_header;
            eventData.s0rbody = proto;
            eventData.s0rptype = DecoderSelecType.V1_Decoder;
            AdapterSvr.CurrInstance.PostEvent(-1, eventData);
        }
        else if (pt == DecoderSelecType.V3_Decoder)
        {
            // The V3 header has no version or ack_type set, so the ack_type argument only affects
            // V1 frames, where it also decides retransmission storage.
            ProtoV3Header v3_header = new ProtoV3Header();
            v3_header.flag = ProtoFlag.DEF_FIXED_FRAME_HEADER;
            v3_header.robot.id = lastInfo.robot_id;
            v3_header.robot.type = lastInfo.robot_type;
            v3_header.seqnum = ProtoSeqNumManager.Instance.GetSeqNum(lastInfo.robot_id);
            v3_header.receiver.type = receiver_type;
            v3_header.receiver.id = receiver_id;
            v3_header.sender.type = 0x80;
            v3_header.sender.id = 0x00;
            v3_header.crc8 = 0x00;
            v3_header.protoid = (ushort)RobotProtoIDConvertor.GetRobotCmdID(protoID);

            var eventData = new ToAdapterSvr_SendProtoEvent();
            eventData.uid = u.m_data.m_uid;
            eventData.st = st;
            eventData.s0rheader = v3_header;
            eventData.s0rbody = proto;
            eventData.s0rptype = DecoderSelecType.V3_Decoder;
            AdapterSvr.CurrInstance.PostEvent(-1, eventData);
        }
    }

    /// <summary>
    /// Packs the proto immediately; dataLen comes from GetSize rather than from the packed byte
    /// count, so the two must agree for the framed length to be correct.
    /// </summary>
    public void SendS1Proto(Translator u, int protoID, S1ProtoBase proto, SendProtoType st)
    {
        S1ProtoHeader pch_header = new S1ProtoHeader();
        pch_header.protoID = (UInt16)protoID;
        pch_header.dataLen = (UInt32)proto.GetSize();
        ByteBuffer pch_body = new ByteBuffer();
        proto.Pack(pch_body);

        ToAdapterSvr_SendProtoEvent eventData = new ToAdapterSvr_SendProtoEvent();
        eventData.uid = u.m_data.m_uid;
        eventData.st = st;
        eventData.s1cheader = pch_header;
        eventData.s1cbody = pch_body;

        AdapterSvr.CurrInstance.PostEvent(-1, eventData);
    }

    /// <summary>
    /// For an already packed body, dataLen is the buffer's current length and the buffer itself is
    /// posted as the body.
    /// </summary>
    public void SendS1Proto(Translator u, int protoID, ByteBuffer s1body, SendProtoType st)
    {
        S1ProtoHeader pch_header = new S1ProtoHeader();
        pch_header.protoID = (UInt16)protoID;
        pch_header.dataLen = (UInt32)s1body.GetLength();

        ToAdapterSvr_SendProtoEvent eventData = new ToAdapterSvr_SendProtoEvent();
        eventData.uid = u.m_data.m_uid;
        eventData.st = st;
        eventData.s1cheader = pch_header;
        eventData.s1cbody = s1body;

        AdapterSvr.CurrInstance.PostEvent(-1, eventData);
    }

    // 一级路由表
    private void ToAdapterSvr_OnRegisterEventSvcID(ToAdapterSvr_RegisterEventSvcID_Event ev)
    {
        if (ev == null) { return; }
        if (ev.protoid == 0 || ev.svcid == 0) { return; }
        if (!m_evmapArr.ContainsKey(ev.protoid))
        {
            m_evmapArr.Add(ev.protoid, ev.svcid);
        }
    }

    // 协议接收
    private void ToAdapterSvr_OnRecvProto(ToAdapterSvr_RecvProtoEvent ev)
    {
        // Hands the packet to the owning translator's queue, where its Update processes it; events
        // for an unknown uid are dropped.
        if (ev == null) { return; }
        if (m_translators.ContainsKey(ev.uid))
        {
            m_translators[ev.uid].EnqueuePacket(ev);
        }
        else
        {
            ev = null;
        }
    }

    // 协议发送
    private void ToAdapterSvr_OnSendProto(ToAdapterSvr_SendProtoEvent ev)
    {
        if (ev == null) { return; }

        Translator u = getTranslator_From_UID(ev.uid);
        if (u == null) { return; }

        // These names are both the visitor UDP channel names and the keys of
        // m_S0RobotUDP_ServerChannels.
        string[] s0_pch_names = new string[] { "udp_wifi", "udp_video", };

        byte[] s0cbuffer = null;

        // Header and body are both required. The header object is changed in place: a 12-byte body
        // sets datalen 12, and the frame is the serialized header followed by those 12 bytes.
        if (ev.s0cheader != null && ev.s0cbody != null)
        {
            byte[] s0cbodybuffer = ProtoManager.StructToBytes(ev.s0cbody);

            ProtoClientHeader pch_header = ev.s0cheader as ProtoClientHeader;
            pch_header.datalen = (UInt16)s0cbodybuffer.Length;

            byte[] s0cheaderbuffer = ProtoManager.StructToBytes(ev.s0cheader);

            s0cbuffer = new byte[s0cheaderbuffer.Length + s0cbodybuffer.Length];
            Array.Copy(s0cheaderbuffer, 0, s0cbuffer, 0, s0cheaderbuffer.Length);
            Array.Copy(s0cbodybuffer, 0, s0cbuffer, s0cheaderbuffer.Length, s0cbodybuffer.Length);
        }

        // 发送S0Robot
        byte[] s0rbuffer = null;

        // Robot frames are header plus body plus a 2-byte CRC16, with datalen and crc8 patched
        // into the shared header object first.
        if (ev.s0rheader != null && ev.s0rbody != null)
        {
            byte[] s0rbodybuffer = ProtoManager.StructToBytes(ev.s0rbody);

            DecoderSelecType pt = ev.s0rptype;

            if (pt == DecoderSelecType.V1_Decoder)
            {
                ProtoV1Header pch_header = ev.s0rheader as ProtoV1Header;

                pch_header.datalen = (UInt16)s0rbodybuffer.Length;

                // The V1 CRC8 is computed over the first 3 bytes of the header as serialized after
                // datalen is set.
                byte[] tmp_header_bytes = ProtoManager.StructToBytes(pch_header);

                pch_header.crc8 = CRCCheck.GetCRC8(tmp_header_bytes, 0, 3);

                // With ack_type 0x01, the default in SendS0RobotProto, the whole event is stored
                // keyed by robot id, sequence number and protocol id.
                if (pch_header.ack_type == 0x01)
                {
                    Retransmis.Instance.Save(pch_header.robot.id, pch_header.seqnum, pch_header.protoid, ev);
                }
            }
            if (pt == DecoderSelecType.V3_Decoder)
            {
                ProtoV3Header pch_header = ev.s0rheader as ProtoV3Header;
                pch_header.datalen = (UInt16)s0rbodybuffer.Length;
                byte[] tmp_header_bytes = ProtoManager.StructToBytes(pch_header);

                // The V3 CRC8 covers every header byte except the last one, the header length
                // being taken from the marshalled struct size.
                int pch_header_len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ProtoV3Header));
                pch_header.crc8 = CRCCheck.GetCRC8(tmp_header_bytes, 0, pch_header_len - 1);
            }

            // The header is serialized again here because pch_header above is the same object as
            // ev.s0rheader, so this copy carries the datalen and crc8 just set. Using
            // tmp_header_bytes instead would send a stale crc8.
            byte[] rs0cheaderbuffer = ProtoManager.StructToBytes(ev.s0rheader);

            // Example: a 14-byte header and 20-byte body give 34 data bytes and a 36-byte buffer;
            // the CRC16 over bytes 0..33 goes into bytes 34 and 35.
            int all_data_length = rs0cheaderbuffer.Length + s0rbodybuffer.Length;
            s0rbuffer = new byte[all_data_length + 2];
            Array.Copy(rs0cheaderbuffer, 0, s0rbuffer, 0, rs0cheaderbuffer.Length);
            Array.Copy(s0rbodybuffer, 0, s0rbuffer, rs0cheaderbuffer.Length, s0rbodybuffer.Length);

            // Only the first two bytes of BitConverter's result are copied; on a little-endian
            // host these are the low-order bytes.
            byte[] crc16 = BitConverter.GetBytes(CRCCheck.GetCRC16(s0rbuffer, 0, all_data_length));
            Array.Copy(crc16, 0, s0rbuffer, all_data_length, 2);

            // 下行流量统计
            if (u.m_data.IsActiveVistorChannel("udp_wifi"))
            {
                u.m_data.m_wifi_downlink_speed += (uint)s0rbuffer.Length;
            }

            if (u.m_data.IsActiveVistorChannel("udp_video"))
            {
                u.m_data.m_video_downlink_speed += (uint)s0rbuffer.Length;
            }
        }

        byte[] s1cbuffer = null;

        // The S1 frame is the packed S1 header followed by the body bytes.
        if (ev.s1cheader != null && ev.s1cbody != null)
        {
            ByteBuffer en_header_byte_buffer = new ByteBuffer();
            (ev.s1cheader as S1ProtoHeader).Pack(en_header_byte_buffer);

            en_header_byte_buffer.WriteBytes((ev.s1cbody as ByteBuffer).ToBytes());

            s1cbuffer = en_header_byte_buffer.ToBytes();
        }


        // 不同连接不同发送
        if (ev.st == SendProtoType.SENDPROTOTYPE_S0CLIENT)
        {
            var _channel = u.m_data.GetVistorChannel("tcp") as IChannel;
            if (_channel != null)
            {
                // Frames go out in S1, S0 client, S0 robot order, each in its own new buffer; the
                // writes are not awaited.
                byte[][] _tmp = new byte[][] { s1cbuffer, s0cbuffer, s0rbuffer };
                foreach (var _item in _tmp)
                {
                    if (_item != null)
                    {
                        var response = Unpooled.Buffer();
                        response.WriteBytes(_item);
                        _channel.WriteAndFlushAsync(response);
                    }
                }
            }

            // For each visitor UDP channel the translator has, client frames are sent through the
            // shared client server channels and robot frames through the server channel seeded
            // under the same name.
            foreach (var name in s0_pch_names)
            {
                var _vistor = u.m_data.GetVistorChannel(name);
                if (_vistor == null)
                {
                    continue;
                }

                // The visitor channel object is expected to be an EndPoint; `as` gives null for
                // anything else.
                System.Net.EndPoint _channel_endpoint = _vistor as System.Net.EndPoint;

                if (s1cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s1cbuffer);
                    var packet = new DatagramPacket(response, _channel_endpoint);
                    m_S1ClientUDP_ServerChannel.WriteAndFlushAsync(packet);
                }

                if (s0cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0cbuffer);
                    var packet = new DatagramPacket(response, _channel_endpoint);
                    m_S0ClientUDP_ServerChannel.WriteAndFlushAsync(packet);
                }

                if (s0rbuffer != null)
                {
                    var _server_channel = m_S0RobotUDP_ServerChannels[name];
                    if (_server_channel == null)
                    {
                        // This continue skips only the robot frame for this name, because the
                        // client frames for it were already written above.
                        continue;
                    }

                    // For "udp_video" the endpoint is used unchanged; for "udp_wifi" a new
                    // endpoint on port 60000 is built. A null result means the build failed and
                    // was logged.
                    System.Net.EndPoint _reset_endpoint = BuildS0RobotEndPoint(_channel_endpoint, name);
                    if (_reset_endpoint == null)
                    {
                        string error_info = string.Format("[Error] {0} {1} Reset EndPoint = null", u.m_data.m_login_req.account, name);
                        Shell.LogError_Debug(LogType.Log_Other, 0, error_info);
                        Logger.LogInfo(error_info);
                        continue;
                    }

                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0rbuffer);
                    DatagramPacket packet = new DatagramPacket(response, _reset_endpoint);
                    _server_channel.WriteAndFlushAsync(packet);

                    // When the config flag is on, a second copy of the wifi robot frame goes to
                    // the endpoint it came from, through the same server channel.
                    if (name == "udp_wifi" && AdapterSvrS0Config.SendRobotWifiAdditionalPackages)
                    {
                        var response_origin = Unpooled.Buffer();
                        response_origin.WriteBytes(s0rbuffer);
                        DatagramPacket packetOrigin = new DatagramPacket(response_origin, _channel_endpoint);
                        _server_channel.WriteAndFlushAsync(packetOrigin);
                    }
                }
            }
        }
        else
        {
            // On the server side, TCP frames go out in S0 client, S0 robot, S1 order, which
            // differs from the visitor-side order.
            var sChannel = u.m_data.GetServerChannel("tcp");
            if (sChannel != null)
            {
                if (s0cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0cbuffer);
                    sChannel.WriteAndFlushAsync(response);
                }

                if (s0rbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0rbuffer);
                    sChannel.WriteAndFlushAsync(response);
                }

                if (s1cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s1cbuffer);
                    sChannel.WriteAndFlushAsync(response);
                }
            }

            sChannel = u.m_data.GetServerChannel("udp");
            if (sChannel != null)
            {
                // Every server-side datagram is addressed to the fixed server endpoint, not to the
                // udp channel's own remote.
                IPEndPoint _serverSend = new IPEndPoint(IPAddress.Parse(SERVER_IP), S1_UDP_PORT_SERVER);

                if (s0cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0cbuffer);
                    DatagramPacket packet = new DatagramPacket(response, _serverSend);
                    sChannel.WriteAndFlushAsync(packet);
                }

                if (s0rbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s0rbuffer);
                    DatagramPacket packet = new DatagramPacket(response, _serverSend);
                    sChannel.WriteAndFlushAsync(packet);
                }

                if (s1cbuffer != null)
                {
                    var response = Unpooled.Buffer();
                    response.WriteBytes(s1cbuffer);
                    DatagramPacket packet = new DatagramPacket(response, _serverSend);
                    sChannel.WriteAndFlushAsync(packet);
                }
            }
        }
    }

    // 增加译码器
    private void ToAdapterSvr_OnAddTranslator(ToAdapterSvr_AddTranslatorEvent ev)
    {
        // ev.user must be a Translator, otherwise u is null and the next line throws. The first
        // translator stored for a uid is kept; for a duplicate, the new one is not stored and its
        // server "tcp" channel is closed.
        if (ev == null) { return; }

        Translator u = ev.user as Translator;
        if (!m_translators.ContainsKey(u.m_data.m_uid))
        {
            m_translators[u.m_data.m_uid] = u;
        }
        else
        {
            var s = u.m_data.GetServerChannel("tcp");
            if (s != null)
            {
                Logger.LogInfo("[Translator] 多余的RobotTranslator,关闭该连接! removed_channel_localaddress:" + s.LocalAddress + "  threadid:" + Thread.CurrentThread.ManagedThreadId);
                s.CloseAsync();
            }
            
        }
    }

    // 删除译码器
    private void ToAdapterSvr_OnDelTranslator(ToAdapterSvr_DelTranslatorEvent ev)
    {
        // Release runs before removal, so the translator can still be found by uid while it
        // releases; an unknown uid does nothing.
        if (ev == null) { return; }

        Translator u = getTranslator_From_UID(ev.uid);
        if (u != null)
        {
            u.Release(ev.context);

        }
        if (m_translators.ContainsKey(ev.uid))
        {
            Translator transObj;
            m_translators.TryRemove(ev.uid, out transObj);
        }
    }

    /// <summary>
    /// Forwards to the handler created in Init.
    /// </summary>
    private void ToAdapterSvr_OnRedisPublish(ToGateSvr_RedisPublishEvent ev)
    {
        if (ev == null) { return; }

        m_network_handler.RedisPublish(ev.channel_name, ev.data);
    }


    /// <summary>
    /// Forwards to the handler created in Init.
    /// </summary>
    private void ToAdapterSvr_OnRedisSet(ToGateSvr_RedisSetEvent ev)
    {
        if (ev == null) { return; }

        m_network_handler.RedisSet(ev.key, ev.val);
    }


    private void ToAllSvr_OnQuitThread(ToAllSvr_QuitThread_Event ev)
    {

    }

    /// <summary>
    /// Returns -1 for an unregistered id; since registration rejects a service id of 0, a
    /// registered lookup never returns 0.
    /// </summary>
    public Int32 GetEventServiceID(Int32 eventid)
    {
        if (m_evmapArr.ContainsKey(eventid))
        {
            return m_evmapArr[eventid];
        }
        return -1;
    }

    /// <summary>
    /// Builds the address a robot frame is sent to for the named channel. Any exception, such as a
    /// failure to parse the endpoint's string form, is logged and yields null, which the caller
    /// treats as a reason to skip the send.
    /// </summary>
    private EndPoint BuildS0RobotEndPoint(EndPoint sender, String channelName)
    {
        try
        {
            if (channelName == "udp_video")
            {
                // video端口就来源地址不修改
                return sender;
            }
            else if (channelName == "udp_wifi")
            {
                return new IPEndPoint(IPAddress.Parse(sender.ToString()), 60000);
            }
            else
            {
                return sender;
            }
        }
        catch (Exception eg)
        {
            string err_logs = string.Format("[Error] Get S0Robot EndPoint {0}\n{1}", eg.Message, eg.StackTrace);

            Shell.LogError_Debug(LogType.Log_Other, 0, err_logs);

            Logger.LogInfo(err_logs);

            return null;
        }
    }

    /// <summary>
    /// Key tests for the session tables; TCP tables are keyed by channel, UDP tables by remote
    /// endpoint.
    /// </summary>
    public bool ContainsKey_S0ClientTCP(IChannel key)
    {
        return m_S0ClientTCPSessions.ContainsKey(key);
    }
    public bool ContainsKey_S0ClientUDP(EndPoint key)
    {
        return m_S0ClientUDPSessions.ContainsKey(key);
    }
    public bool ContainsKey_S0RobotTCP(IChannel key)
    {
        return m_S0RobotTCPSessions.ContainsKey(key);
    }
    public bool ContainsKey_S0RobotUDP_Wifi(EndPoint key)
    {
        return m_S0RobotUDPSessions_wifi.ContainsKey(key);
    }
    public bool ContainsKey_S0RobotUDP_Video(EndPoint key)
    {
        return m_S0RobotUDPSessions_video.ContainsKey(key);
    }
    public bool ContainsKey_S0RobotUDP_Uwb(EndPoint key)
    {
        return m_S0RobotUDPSessions_uwb.ContainsKey(key);
    }
    public bool ContainsKey_S1ClientTCP(IChannel key)
    {
        return m_S1ClientTCPSessions.ContainsKey(key);
    }
    public bool ContainsKey_S1ClientUDP(EndPoint key)
    {
        return m_S1ClientUDPSessions.ContainsKey(key);
    }

    /// <summary>
    /// Value tests scan every entry with Equals, so their cost grows with the table size.
    /// </summary>
    public bool ContainsVal_S0ClientTCP(IChannel val)
    {
        return m_S0ClientTCPSessions.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S0ClientUDP(IChannel val)
    {
        return m_S0ClientUDPSessions.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S0RobotTCP(IChannel val)
    {
        return m_S0RobotTCPSessions.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S0RobotUDP_Wifi(IChannel val)
    {
        return m_S0RobotUDPSessions_wifi.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S0RobotUDP_Video(IChannel val)
    {
        return m_S0RobotUDPSessions_video.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S0RobotUDP_Uwb(IChannel val)
    {
        return m_S0RobotUDPSessions_uwb.Values.Any(value => value.Equals(val));
    }

    public bool ContainsVal_S1ClientTCP(IChannel val)
    {
        return m_S1ClientTCPSessions.Values.Any(value => value.Equals(val));
    }
    public bool ContainsVal_S1ClientUDP(IChannel val)
    {
        return m_S1ClientUDPSessions.Values.Any(value => value.Equals(val));
    }

    /// <summary>
    /// GetVal returns the mapped channel, or null when the key is absent.
    /// </summary>
    public IChannel GetVal_S0ClientTCP(IChannel key)
    {
        return ContainsKey_S0ClientTCP(key) ? m_S0ClientTCPSessions[key] : null;
    }
    public IChannel GetVal_S0ClientUDP(EndPoint key)
    {
        return ContainsKey_S0ClientUDP(key) ? m_S0ClientUDPSessions[key] : null;
    }
    public IChannel GetVal_S0RobotTCP(IChannel key)
    {
        return ContainsKey_S0RobotTCP(key) ? m_S0RobotTCPSessions[key] : null;
    }
    public IChannel GetVal_S0RobotUDP_Wifi(EndPoint key)
    {
        return ContainsKey_S0RobotUDP_Wifi(key) ? m_S0RobotUDPSessions_wifi[key] : null;
    }
    public IChannel GetVal_S0RobotUDP_Video(EndPoint key)
    {
        return ContainsKey_S0RobotUDP_Video(key) ? m_S0RobotUDPSessions_video[key] : null;
    }
    public IChannel GetVal_S0RobotUDP_Uwb(EndPoint key)
    {
        return ContainsKey_S0RobotUDP_Uwb(key) ? m_S0RobotUDPSessions_uwb[key] : null;
    }
    public IChannel GetVal_S1ClientTCP(IChannel key)
    {
        return ContainsKey_S1ClientTCP(key) ? m_S1ClientTCPSessions[key] : null;
    }
    public IChannel GetVal_S1ClientUDP(EndPoint key)
    {
        return ContainsKey_S1ClientUDP(key) ? m_S1ClientUDPSessions[key] : null;
    }

    /// <summary>
    /// Reverse lookups scan for the first pair whose value is the same reference; with several keys
    /// mapped to one channel, the key returned depends on enumeration order, and null means no
    /// match.
    /// </summary>
    public IChannel GetKey_S0ClientTCP(IChannel val)
    {
        return ContainsVal_S0ClientTCP(val) ? m_S0ClientTCPSessions.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public EndPoint GetKey_S0ClientUDP(IChannel val)
    {
        return ContainsVal_S0ClientUDP(val) ? m_S0ClientUDPSessions.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public IChannel GetKey_S0RobotTCP(IChannel val)
    {
        return ContainsVal_S0RobotTCP(val) ? m_S0RobotTCPSessions.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public EndPoint GetKey_S0RobotUDP_Wifi(IChannel val)
    {
        return ContainsVal_S0RobotUDP_Wifi(val) ? m_S0RobotUDPSessions_wifi.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public EndPoint GetKey_S0RobotUDP_Video(IChannel val)
    {
        return ContainsVal_S0RobotUDP_Video(val) ? m_S0RobotUDPSessions_video.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public EndPoint GetKey_S0RobotUDP_Uwb(IChannel val)
    {
        return ContainsVal_S0RobotUDP_Uwb(val) ? m_S0RobotUDPSessions_uwb.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public IChannel GetKey_S1ClientTCP(IChannel val)
    {
        return ContainsVal_S1ClientTCP(val) ? m_S1ClientTCPSessions.FirstOrDefault(q => q.Value == val).Key : null;
    }
    public EndPoint GetKey_S1ClientUDP(IChannel val)
    {
        return ContainsVal_S1ClientUDP(val) ? m_S1ClientUDPSessions.FirstOrDefault(q => q.Value == val).Key : null;
    }

    /// <summary>
    /// Counts are read from the concurrent tables and may change right after being returned.
    /// </summary>
    public int Count_S0ClientTCP()
    {
        return m_S0ClientTCPSessions.Count;
    }
    public int Count_S0ClientUDP()
    {
        return m_S0ClientUDPSessions.Count;
    }
    public int Count_S0RobotTCP()
    {
        return m_S0RobotTCPSessions.Count;
    }
    public int Count_S0RobotUDP_Wifi()
    {
        return m_S0RobotUDPSessions_wifi.Count;
    }
    public int Count_S0RobotUDP_Video()
    {
        return m_S0RobotUDPSessions_video.Count;
    }
    public int Count_S0RobotUDP_Uwb()
    {
        return m_S0RobotUDPSessions_uwb.Count;
    }
    public int Count_S1ClientTCP()
    {
        return m_S1ClientTCPSessions.Count;
    }
    public int Count_S1ClientUDP()
    {
        return m_S1ClientUDPSessions.Count;
    }

    /// <summary>
    /// The indexer already overwrites an existing key, so force only adds a remove first and the
    /// final state is the same. Returns the count after the add: adding a new key to 3 entries
    /// returns 4, while replacing an existing one returns 3.
    /// </summary>
    public Int32 Add_S0ClientTCP(IChannel key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0ClientTCP(key);
        }

        m_S0ClientTCPSessions[key] = val;
        return m_S0ClientTCPSessions.Count;
    }

    public Int32 Add_S0ClientUDP(EndPoint key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0ClientUDP(key);
        }

        m_S0ClientUDPSessions[key] = val;
        return m_S0ClientUDPSessions.Count;
    }

    public Int32 Add_S0RobotTCP(IChannel key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0RobotTCP(key);
        }

        m_S0RobotTCPSessions[key] = val;
        return m_S0RobotTCPSessions.Count;
    }

    public Int32 Add_S0RobotUDP_Wifi(EndPoint key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0RobotUDP_Wifi(key);
        }

        m_S0RobotUDPSessions_wifi[key] = val;
        return m_S0RobotUDPSessions_wifi.Count;
    }

    public Int32 Add_S0RobotUDP_Video(EndPoint key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0RobotUDP_Video(key);
        }

        m_S0RobotUDPSessions_video[key] = val;
        return m_S0RobotUDPSessions_video.Count;
    }

    public Int32 Add_S0RobotUDP_Uwb(EndPoint key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S0RobotUDP_Uwb(key);
        }

        m_S0RobotUDPSessions_uwb[key] = val;
        return m_S0RobotUDPSessions_uwb.Count;
    }

    public Int32 Add_S1ClientTCP(IChannel key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S1ClientTCP(key);
        }

        m_S1ClientTCPSessions[key] = val;
        return m_S1ClientTCPSessions.Count;
    }

    public Int32 Add_S1ClientUDP(EndPoint key, IChannel val, bool force = false)
    {
        if (force)
        {
            Remove_S1ClientUDP(key);
        }

        m_S1ClientUDPSessions[key] = val;
        return m_S1ClientUDPSessions.Count;
    }

    /// <summary>
    /// A missing key is a no-op; the returned value is the count left afterwards.
    /// </summary>
    public Int32 Remove_S0ClientTCP(IChannel key)
    {
        IChannel outerVal;
        m_S0ClientTCPSessions.TryRemove(key, out outerVal);
        return m_S0ClientTCPSessions.Count;
    }
    public Int32 Remove_S0ClientUDP(EndPoint key)
    {
        IChannel outerVal;
        m_S0ClientUDPSessions.TryRemove(key, out outerVal);
        return m_S0ClientUDPSessions.Count;
    }
    public Int32 Remove_S0RobotTCP(IChannel key)
    {
        IChannel outerVal;
        m_S0RobotTCPSessions.TryRemove(key, out outerVal);
        return m_S0RobotTCPSessions.Count;
    }
    public Int32 Remove_S0RobotUDP_Wifi(EndPoint key)
    {
        IChannel outerVal;
        m_S0RobotUDPSessions_wifi.TryRemove(key, out outerVal);
        return m_S0RobotUDPSessions_wifi.Count;
    }
    public Int32 Remove_S0RobotUDP_Video(EndPoint key)
    {
        IChannel outerVal;
        m_S0RobotUDPSessions_video.TryRemove(key, out outerVal);
        return m_S0RobotUDPSessions_video.Count;
    }
    public Int32 Remove_S0RobotUDP_Uwb(EndPoint key)
    {
        IChannel outerVal;
        m_S0RobotUDPSessions_uwb.TryRemove(key, out outerVal);
        return m_S0RobotUDPSessions_uwb.Count;
    }
    public Int32 Remove_S1ClientTCP(IChannel key)
    {
        IChannel outerVal;
        m_S1ClientTCPSessions.TryRemove(key, out outerVal);
        return m_S1ClientTCPSessions.Count;
    }
    public Int32 Remove_S1ClientUDP(EndPoint key)
    {
        IChannel outerVal;
        m_S1ClientUDPSessions.TryRemove(key, out outerVal);
        return m_S1ClientUDPSessions.Count;
    }

    /// <summary>
    /// Looks up the peer before anything closes, then closes both channels and removes the entry,
    /// tracing the remaining count.
    /// </summary>
    public void Disconnect_S0ClientTCP(IChannel key)
    {
        IChannel val_ = GetVal_S0ClientTCP(key);
        if (key != null)
        {
            key.CloseAsync();
        }
        if (val_ != null)
        {
            val_.CloseAsync();
        }
        Int32 itemCount = Remove_S0ClientTCP(key);
        Common._Trace("- S0 Client TcpTcp Count " + itemCount);
    }
    public void Disconnect_S0RobotTCP(IChannel key)
    {
        IChannel val_ = GetVal_S0RobotTCP(key);
        if (key != null)
        {
            key.CloseAsync();
        }
        if (val_ != null)
        {
            val_.CloseAsync();
        }
        Int32 itemCount = Remove_S0RobotTCP(key);
        Common._Trace("- S0 Robot TcpTcp Count " + itemCount);
    }
    /// <summary>
    /// An endpoint cannot be closed, so UDP disconnects remove the entry and close only the mapped
    /// channel.
    /// </summary>
    public void Disconnect_S0RobotUDP_Wifi(EndPoint key)
    {
        IChannel val_ = GetVal_S0RobotUDP_Wifi(key);
        if (key != null)
        {
            Remove_S0RobotUDP_Wifi(key);
        }
        if (val_ != null)
        {
            val_.CloseAsync();
        }
        Int32 itemCount = Count_S0RobotUDP_Wifi();
        Common._Trace("- S0 Robot Udp(wifi)Tcp Count " + itemCount);
    }
    public void Disconnect_S0RobotUDP_Video(EndPoint key)
    {
        IChannel val_ = GetVal_S0RobotUDP_Video(key);
        if (key != null)
        {
            Remove_S0RobotUDP_Video(key);
        }
        if (val_ != null)
        {
            val_.CloseAsync();
        }
        Int32 itemCount = Count_S0RobotUDP_Video();
        Common._Trace("- S0 Robot Udp(video)Tcp Count " + itemCount);
    }
    public void Disconnect_S0RobotUDP_Uwb(EndPoint key)
    {
        IChannel val_ = GetVal_S0RobotUDP_Uwb(key);
        if (key != null)
        {
            Remove_S0RobotUDP_Uwb(key);
        }
        if (val_ != null)
        {
            val_.CloseAsync();
        }
        
        Int32 itemCount = Count_S0RobotUDP_Uwb();
        Common._Trace("- S0 Robot Udp(uwb)Tcp Count " + itemCount);
    }

    /// <summary>
    /// A repeat call for a sender already warming up changes nothing. The timer callback posts
    /// every queued event in enqueue order and then drops the queue, after which SendRecvProtoEvent
    /// posts that sender's events directly.
    /// </summary>
    public void AddToWarmList(long key)
    {
        if (m_WarmUps.ContainsKey(key))
        {
            return;
        }

        m_WarmUps[key] = new ConcurrentQueue<BaseEvent>();
        m_timer_mgr.AddTimer(-1, 0.5f, 1L, new Func<int, long, int>((int timerID, long callcount) =>
        {
            if (!m_WarmUps.ContainsKey(key))
            {
                return 1;
            }

            foreach (var item in m_WarmUps[key])
            {
                AdapterSvr.CurrInstance.PostEvent(-1, item);
            }

            ConcurrentQueue<BaseEvent> queue;
            m_WarmUps.TryRemove(key, out queue);

            return 1;
        }));
    }
    /// <summary>
    /// Overwrites any earlier entry, so only the latest receive info per key is kept.
    /// </summary>
    public void AddToLastRecvList(long key, LastRecvProtoInfo ev)
    {
        m_LastRecv[key] = ev;
    }
    public LastRecvProtoInfo GetLastRecv(long key)
    {
        if (m_LastRecv.ContainsKey(key))
        {
            return m_LastRecv[key];
        }
        return null;
    }

    /// <summary>
    /// While a warm-up queue exists for the sender, the event is held there; otherwise it is posted
    /// at once.
    /// </summary>
    public void SendRecvProtoEvent(long sender, ToAdapterSvr_RecvProtoEvent ev)
    {
        if (m_WarmUps.ContainsKey(sender))
        {
            m_WarmUps[sender].Enqueue(ev);
            return;
        }

        AdapterSvr.CurrInstance.PostEvent(-1, ev);
    }

    /// <summary>
    /// Each lookup walks all translators and returns the first whose channel matches by ==, or null
    /// if none does.
    /// </summary>
    public Translator getTranslator_From_ChannelVistorTcp(IChannel channel)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;

            if (u.m_data.GetVistorChannel("tcp") == channel)
                return u;
        }
        return null;
    }
    public Translator getTranslator_From_ChannelVistorUdp(System.Net.EndPoint channel, string type)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;

            if (u.m_data.GetVistorChannel(type) == channel)
                return u;
        }
        return null;
    }
    public Translator getTranslator_From_ChannelServerTcp(IChannel channel)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;

            if (u.m_data.GetServerChannel("tcp") == channel)
                return u;
        }
        return null;
    }
    public Translator getTranslator_From_ChannelServerUdp(IChannel channel)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;

            if (u.m_data.GetServerChannel("udp") == channel)
                return u;
        }
        return null;
    }
    /// <summary>
    /// Matches the account from the translator's stored login request; the first match wins.
    /// </summary>
    public Translator getTranslator_From_Account(string account)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;

            if (u.m_data.m_login_req.account == account)
                return u;
        }
        return null;
    }

    /// <summary>
    /// Returns null for an unknown uid instead of throwing.
    /// </summary>
    public Translator getTranslator_From_UID(long uid)
    {
        if (!m_translators.ContainsKey(uid))
            return null;
        return m_translators[uid];
    }

    public Translator getTranslator_From_S0Id(byte s0id)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;
            if (u.m_data.m_s0_id == s0id)
                return u;
        }
        return null;
    }

    /// <summary>
    /// Delegates matching to the translator data's hash-code check; the first match wins.
    /// </summary>
    public Translator getTranslator_From_VistorChannel(int channel_hash_code)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;
            if (u.m_data.IsExistVistorChannel(channel_hash_code))
                return u;
        }
        return null;
    }

    public Translator getTranslator_From_ServerChannel(int channel_hash_code)
    {
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;
            if (u.m_data.IsExistServerChannel(channel_hash_code))
                return u;
        }
        return null;
    }

    /// <summary>
    /// Collects every translator matching all three fields; returns an empty list when none match.
    /// </summary>
    public List<Translator> getTranslator_From_S0Id_S0Type_LoginAck(byte s0id, byte s0type, e_LoginAck_ResultType result)
    {
        List<Translator> ulist = new List<Translator>();
        foreach (KeyValuePair<long, Translator> item in m_translators)
        {
            Translator u = item.Value;
            if (u.m_data.m_s0_id == s0id && u.m_data.m_s0_type == s0type && u.m_data.m_login_ack.resultID == result)
                ulist.Add(u);
        }
        return ulist;
    }

    /// <summary>
    /// Example: client 43 gives robot 3, INFANTRY; client 52 gives robot 102, SAPPER. Ids outside
    /// 41..47 and 51..57, such as 48, leave robot id 0 and return (0, 0).
    /// </summary>
    public (byte, byte) getRobotInfo_By_ClientID(byte clientid)
    {
        // 客户端ID从41开始为首发机器人ID
        byte robotid = 0, robottype = 0;
        if (clientid >= 41 && clientid <= 47)
        {
            robotid = (byte)(clientid - 40);
        }
        else if (clientid >= 51 && clientid <= 57)
        {
            robotid = (byte)(clientid + 50);
        }
        if (robotid == 1 || robotid == 101)
        {
            robottype = RobotType.HERO;
        }
        else if (robotid == 2 || robotid == 102)
        {
            robottype = RobotType.SAPPER;
        }
        else if (robotid == 3 || robotid == 103)
        {
            robottype = RobotType.INFANTRY;
        }
        else if (robotid == 4 || robotid == 104)
        {
            robottype = RobotType.INFANTRY;
        }
        else if (robotid == 5 || robotid == 105)
        {
            robottype = RobotType.INFANTRY;    // 就是现在的标准步兵
        }
        else if (robotid == 6 || robotid == 106)
        {
            robottype = RobotType.AIRPLANE;    // 暂时就是现在的英雄
        }
        else if (robotid == 7 || robotid == 107)
        {
            robottype = RobotType.GUARD;    // 暂时就是现在的哨兵
        }
        return (robotid, robottype);
    }

    /// <summary>
    /// Reverses getRobotInfo_By_ClientID: robot 3 gives 43 and robot 102 gives 52. A robot type
    /// outside 1..5 or a robot id outside both ranges returns 0; the type check is numeric only.
    /// </summary>
    public byte getClientID_By_RobotID(byte robotid, byte robottype)
    {
        if (robottype <= 0 || robottype > 5)
        {
            return 0;
        }
        if (robotid >= 1 && robotid <= 7)
        {
            return (byte)(robotid + 40);
        }
        else if (robotid >= 101 && robotid <= 107)
        {
            return (byte)(robotid - 50);
        }
        return 0;
    }
    /// <summary>
    /// True only for the five listed RobotType values.
    /// </summary>
    public bool IsSupportRedundantLink(byte robottype)
    {
        if (robottype == RobotType.HERO || robottype == RobotType.SAPPER || robottype == RobotType.INFANTRY || robottype == RobotType.AIRPLANE || robottype == RobotType.GUARD)
        {
            return true;
        }
        return false;
    }
}
