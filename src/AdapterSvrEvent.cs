/*
 * Defines the events that carry work into AdapterSvr: a numeric id per kind of event (EventId), a
 * few of those ids under their event class names (EventType), and one class per id whose
 * constructor hands that id to BaseEvent. Callers fill the public fields after construction. Two
 * event classes instead wrap an already received ToAdapterSvr_RecvProtoEvent, so the original
 * frame travels with them.
 */
using DotNetty.Transport.Channels;

#region EventId
/// <summary>
/// One id per event class. S2A: handlers to AdapterSvr, D2A: data (Redis) to AdapterSvr,
/// A2R: AdapterSvr to a robot.
/// </summary>
public enum EventId
{
    /// <summary>
    /// Only EventId_None has an explicit value; the others count up from it in declaration order.
    /// Inserting or reordering a member shifts every later id, including the values EventType
    /// copies from here.
    /// </summary>
    EventId_None = 0,
    EventId_S2A_RegisterEventSvcID,
    EventId_S2A_RecvProto,
    EventId_S2A_SendProto,
    EventId_S2A_AddTranslator,
    EventId_S2A_DelTranslator,
    EventId_D2A_RedisPublish,
    EventId_D2A_RedisSet,
    EventId_ALLToALL_QuitThread,
    EventId_S2A_StopRetransmit,
    EventId_A2R_SendRetransmissionAck,
}

/// <summary>
/// The same ids under the names of their event classes.
/// </summary>
public enum EventType
{
    /// <summary>
    /// Each member takes its value from EventId, so an EventType cast to int equals the id that the
    /// matching class passes to BaseEvent.
    /// </summary>
    ToAdapterSvr_AddTranslatorEvent = EventId.EventId_S2A_AddTranslator,
    ToAdapterSvr_DelTranslatorEvent = EventId.EventId_S2A_DelTranslator,
    ToAdapterSvr_StopRetransmitEvent = EventId.EventId_S2A_StopRetransmit,
    ToS0Robot_SendRetransmissionAckEvent = EventId.EventId_A2R_SendRetransmissionAck,
}
#endregion

#region Events
public class ToAdapterSvr_RegisterEventSvcID_Event : BaseEvent
{
    public int protoid;
    public int svcid;

    public ToAdapterSvr_RegisterEventSvcID_Event() : base((int)EventId.EventId_S2A_RegisterEventSvcID)
    {
    }
}

/// <summary>
/// A decoded frame: S0 robot (s0r*), S0 client (s0c*) or S1 (s1c*). from_server marks frames
/// that came from the match server; all others came from the visitor on channel_type.
/// </summary>
public class ToAdapterSvr_RecvProtoEvent : BaseEvent
{
    public long uid;
    /// <summary>
    /// Which header/body pair is filled depends on the visitor's protocol. The translators cast
    /// s0rheader to ProtoV1Header or ProtoV3Header according to s0rptype, and read s1cbody as a
    /// byte[].
    /// </summary>
    public object s0rheader;
    public object s0rbody;
    public DecoderSelecType s0rptype;
    public object s0cheader;
    public object s0cbody;
    public object s1cheader;
    public object s1cbody;
    public string channel_type;
    public uint datalen;
    public bool from_server;

    public ToAdapterSvr_RecvProtoEvent() : base((int)EventId.EventId_S2A_RecvProto)
    {
    }
}

public class ToAdapterSvr_SendProtoEvent : BaseEvent
{
    public long uid;
    /// <summary>
    /// SENDPROTOTYPE_S0CLIENT sends toward the visitor, and SENDPROTOTYPE_S1SERVER sends toward the
    /// match server.
    /// </summary>
    public SendProtoType st;
    public object s0rheader;
    public object s0rbody;
    public DecoderSelecType s0rptype;
    public object s0cheader;
    public object s0cbody;
    public object s1cheader;
    public object s1cbody;
    public bool isRetransmitEvent;

    public ToAdapterSvr_SendProtoEvent() : base((int)EventId.EventId_S2A_SendProto)
    {
    }
}

public class ToAdapterSvr_AddTranslatorEvent : BaseEvent
{
    /// <summary>
    /// NetworkingInitHandler stores a Translator here, typed as object.
    /// </summary>
    public object user;

    public ToAdapterSvr_AddTranslatorEvent() : base((int)EventId.EventId_S2A_AddTranslator)
    {
    }
}

public class ToAdapterSvr_DelTranslatorEvent : BaseEvent
{
    public long uid;
    public IChannelHandlerContext context;

    public ToAdapterSvr_DelTranslatorEvent() : base((int)EventId.EventId_S2A_DelTranslator)
    {
    }
}

public class ToGateSvr_RedisPublishEvent : BaseEvent
{
    public string channel_name;
    public string data;

    public ToGateSvr_RedisPublishEvent() : base((int)EventId.EventId_D2A_RedisPublish)
    {
    }
}

public class ToGateSvr_RedisSetEvent : BaseEvent
{
    public string key;
    public string val;

    public ToGateSvr_RedisSetEvent() : base((int)EventId.EventId_D2A_RedisSet)
    {
    }
}

public class ToAllSvr_QuitThread_Event : BaseEvent
{
    public ToAllSvr_QuitThread_Event() : base((int)EventId.EventId_ALLToALL_QuitThread)
    {
    }
}

public class ToAdapterSvr_StopRetransmitEvent : BaseEvent
{
    /// <summary>
    /// Holds a reference to the received event, not a copy, so its header and body stay reachable.
    /// </summary>
    public ToAdapterSvr_RecvProtoEvent recvEv;

    public ToAdapterSvr_StopRetransmitEvent(ToAdapterSvr_RecvProtoEvent _recvEv) : base((int)EventId.EventId_S2A_StopRetransmit)
    {
        recvEv = _recvEv;
    }
}

public class ToS0Robot_SendRetransmissionAckEvent : BaseEvent
{
    public ToAdapterSvr_RecvProtoEvent recvEv;

    /// <summary>
    /// Takes the same received event as the stop-retransmit event, but under the A2R id.
    /// </summary>
    public ToS0Robot_SendRetransmissionAckEvent(ToAdapterSvr_RecvProtoEvent _recvEv) : base((int)EventId.EventId_A2R_SendRetransmissionAck)
    {
        recvEv = _recvEv;
    }
}
#endregion
