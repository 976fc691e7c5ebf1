using System.Collections.Concurrent;
using System.Net;
using DotNetty.Transport.Channels;

#region TranslatorData
/// <summary>
/// What a translator knows of its visitor and its server link. Visitor channels are kept by
/// name: "tcp" holds the visitor's IChannel, "udp_wifi" and "udp_video" its remote EndPoint.
/// Server channels too: "tcp" is the link to the match server. Only the public fields are dumped.
/// </summary>
public class TranslatorData
{
    public long m_uid;
    public byte m_s0_id;
    public byte m_s0_type;
    public int m_ip_hash;
    public int m_mac_hash;
    public S1ProtoLoginReq m_login_req = new S1ProtoLoginReq();
    public S1ProtoLoginAck m_login_ack = new S1ProtoLoginAck();

    // channel name -> last receive time in ms
    public ConcurrentDictionary<string, long> m_vistor_timestamps = new ConcurrentDictionary<string, long>();
    public ConcurrentDictionary<string, long> m_server_timestamps = new ConcurrentDictionary<string, long>();

    // 下行流量统计
    public uint m_wifi_downlink_speed;
    public uint m_video_downlink_speed;

    private ConcurrentDictionary<string, object> m_vistor_channels = new ConcurrentDictionary<string, object>();
    private ConcurrentDictionary<string, IChannel> m_server_channels = new ConcurrentDictionary<string, IChannel>();

    public void SetVistorChannel(string name, object channel)
    {
        m_vistor_channels[name] = channel;
    }

    public object GetVistorChannel(string name)
    {
        object channel;
        return m_vistor_channels.TryGetValue(name, out channel) ? channel : null;
    }

    public void SetServerChannel(string name, IChannel channel)
    {
        m_server_channels[name] = channel;
    }

    public IChannel GetServerChannel(string name)
    {
        IChannel channel;
        return m_server_channels.TryGetValue(name, out channel) ? channel : null;
    }

    public bool IsExistVistorChannel(int hash_code)
    {
        foreach (var item in m_vistor_channels.Values)
        {
            if (item != null && item.GetHashCode() == hash_code)
                return true;
        }
        return false;
    }

    public bool IsExistServerChannel(int hash_code)
    {
        foreach (var item in m_server_channels.Values)
        {
            if (item != null && item.GetHashCode() == hash_code)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The named visitor channel is set and, for a TCP channel, still open.
    /// </summary>
    public bool IsActiveVistorChannel(string name)
    {
        object channel = GetVistorChannel(name);
        return channel != null && (!(channel is IChannel) || ((IChannel)channel).Active);
    }
}
#endregion

#region Translator
/// <summary>
/// Turns one visitor's frames into S1 frames for the match server and the server's frames back
/// into the visitor's protocol. Packets are queued by AdapterSvrMgr and translated on its thread.
/// </summary>
public abstract class Translator
{
    public TranslatorData m_data = new TranslatorData();

    private ConcurrentQueue<ToAdapterSvr_RecvProtoEvent> m_packets = new ConcurrentQueue<ToAdapterSvr_RecvProtoEvent>();

    public void Init(long uid)
    {
        m_data.m_uid = uid;
    }

    public void EnqueuePacket(ToAdapterSvr_RecvProtoEvent ev)
    {
        m_packets.Enqueue(ev);
    }

    public void Update()
    {
        ToAdapterSvr_RecvProtoEvent ev;
        while (m_packets.TryDequeue(out ev))
        {
            long now = Common.GetCurrTimeStamp(1);
            if (ev.from_server)
            {
                m_data.m_server_timestamps["tcp"] = now;
                TranslateFromServer(ev);
            }
            else
            {
                m_data.m_vistor_timestamps[ev.channel_type ?? "tcp"] = now;
                TranslateFromVistor(ev);
            }
        }
    }

    protected abstract void TranslateFromVistor(ToAdapterSvr_RecvProtoEvent ev);

    protected abstract void TranslateFromServer(ToAdapterSvr_RecvProtoEvent ev);

    /// <summary>
    /// Drops the visitor's entries from AdapterSvrMgr's session maps.
    /// </summary>
    protected abstract void RemoveSessions(AdapterSvrMgr mgr, IChannel tcp, EndPoint wifi, EndPoint video);

    /// <summary>
    /// Closes the server link and the visitor's TCP link, and forgets the visitor's sessions so
    /// that it can connect again.
    /// </summary>
    public void Release(IChannelHandlerContext context)
    {
        IChannel server = m_data.GetServerChannel("tcp");
        IChannel tcp = m_data.GetVistorChannel("tcp") as IChannel;
        RemoveSessions(AdapterSvrMgr.Instance, tcp, m_data.GetVistorChannel("udp_wifi") as EndPoint, m_data.GetVistorChannel("udp_video") as EndPoint);
        if (server != null)
        {
            server.CloseAsync();
        }
        if (tcp != null)
        {
            tcp.CloseAsync();
        }
        Logger.LogInfo(string.Format("[Translator] Release {0} uid:{1} s0id:{2}", GetType().Name, m_data.m_uid, m_data.m_s0_id));
    }

    /// <summary>
    /// The S0 frame that a server S1ClientTransferRobotProto carries, or null for another message.
    /// </summary>
    protected static S1ClientTransferRobotProto UnPackTransfer(ToAdapterSvr_RecvProtoEvent ev)
    {
        S1ProtoHeader header = ev.s1cheader as S1ProtoHeader;
        if (header == null || header.protoID != S1ProtoDef.ID_S1ClientTransferRobotProto)
        {
            return null;
        }
        S1ClientTransferRobotProto proto = new S1ClientTransferRobotProto();
        proto.UnPack(header, new ByteBuffer((byte[])ev.s1cbody));
        return proto;
    }

    /// <summary>
    /// Sends one S0 frame's ProtoDef id and body to the server.
    /// </summary>
    protected void SendTransfer(ushort protoid, object body)
    {
        S1ClientTransferRobotProto proto = new S1ClientTransferRobotProto();
        proto.protoid = protoid;
        proto.data = ProtoManager.StructToBytes(body);
        AdapterSvrMgr.Instance.SendS1Proto(this, S1ProtoDef.ID_S1ClientTransferRobotProto, proto, SendProtoType.SENDPROTOTYPE_S1SERVER);
    }
}

/// <summary>
/// A translator that serves one visitor, whose links AdapterSvrMgr.CheckLinks watches.
/// </summary>
public abstract class TranslatorVistor : Translator
{
}
#endregion

#region S0RobotTranslator
/// <summary>
/// A robot over UDP (wifi and video links) or TCP.
/// </summary>
public class S0RobotTranslator : TranslatorVistor
{
    // The same frame arriving on both links is passed on once.
    private ProtoSeqNumFilter m_seq_filter = new ProtoSeqNumFilter();

    protected override void TranslateFromVistor(ToAdapterSvr_RecvProtoEvent ev)
    {
        ushort protoid;
        ushort seqnum;
        if (ev.s0rptype == DecoderSelecType.V1_Decoder)
        {
            ProtoV1Header header = ev.s0rheader as ProtoV1Header;
            // 应答包由 Retransmis 处理
            if (header.pack_type == ProtoPackType.PROTO_TYPE_FAST)
            {
                return;
            }
            protoid = header.protoid;
            seqnum = header.seqnum;
        }
        else
        {
            ProtoV3Header header = ev.s0rheader as ProtoV3Header;
            protoid = header.protoid;
            seqnum = header.seqnum;
        }

        if (!m_seq_filter.RecordSequence(seqnum))
        {
            return;
        }
        SendTransfer(protoid, ev.s0rbody);
    }

    protected override void TranslateFromServer(ToAdapterSvr_RecvProtoEvent ev)
    {
        S1ClientTransferRobotProto proto = UnPackTransfer(ev);
        if (proto != null)
        {
            AdapterSvrMgr.Instance.SendS0RobotProto(this, proto.protoid, proto.data, SendProtoType.SENDPROTOTYPE_S0CLIENT);
        }
    }

    protected override void RemoveSessions(AdapterSvrMgr mgr, IChannel tcp, EndPoint wifi, EndPoint video)
    {
        if (tcp != null) mgr.Remove_S0RobotTCP(tcp);
        if (wifi != null) mgr.Remove_S0RobotUDP_Wifi(wifi);
        if (video != null) mgr.Remove_S0RobotUDP_Video(video);
    }
}
#endregion

#region S0ClientTranslator
/// <summary>
/// An S0 client (0xF1 frames) over TCP or UDP.
/// </summary>
public class S0ClientTranslator : TranslatorVistor
{
    protected override void TranslateFromVistor(ToAdapterSvr_RecvProtoEvent ev)
    {
        ProtoClientHeader header = ev.s0cheader as ProtoClientHeader;
        SendTransfer(header.protoid, ev.s0cbody);
    }

    protected override void TranslateFromServer(ToAdapterSvr_RecvProtoEvent ev)
    {
        S1ClientTransferRobotProto proto = UnPackTransfer(ev);
        if (proto != null)
        {
            AdapterSvrMgr.Instance.SendS0ClientProto(this, proto.protoid, proto.data, SendProtoType.SENDPROTOTYPE_S0CLIENT);
        }
    }

    protected override void RemoveSessions(AdapterSvrMgr mgr, IChannel tcp, EndPoint wifi, EndPoint video)
    {
        if (tcp != null) mgr.Remove_S0ClientTCP(tcp);
        if (wifi != null) mgr.Remove_S0ClientUDP(wifi);
    }
}
#endregion

#region S1ClientTranslator
/// <summary>
/// An S1 client over TCP or UDP: its frames pass to the server and back as they are.
/// </summary>
public class S1ClientTranslator : TranslatorVistor
{
    protected override void TranslateFromVistor(ToAdapterSvr_RecvProtoEvent ev)
    {
        S1ProtoHeader header = ev.s1cheader as S1ProtoHeader;
        AdapterSvrMgr.Instance.SendS1Proto(this, header.protoID, new ByteBuffer((byte[])ev.s1cbody), SendProtoType.SENDPROTOTYPE_S1SERVER);
    }

    protected override void TranslateFromServer(ToAdapterSvr_RecvProtoEvent ev)
    {
        S1ProtoHeader header = ev.s1cheader as S1ProtoHeader;
        AdapterSvrMgr.Instance.SendS1Proto(this, header.protoID, new ByteBuffer((byte[])ev.s1cbody), SendProtoType.SENDPROTOTYPE_S0CLIENT);
    }

    protected override void RemoveSessions(AdapterSvrMgr mgr, IChannel tcp, EndPoint wifi, EndPoint video)
    {
        if (tcp != null) mgr.Remove_S1ClientTCP(tcp);
        if (wifi != null) mgr.Remove_S1ClientUDP(wifi);
    }
}
#endregion
