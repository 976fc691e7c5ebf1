/*
 * Runs an event-driven service. Producers post BaseEvent objects into a bounded EventLoop queue,
 * and a consumer takes them out with GetEvent and passes each to ProcessEvent, which calls the
 * delegates registered for that event id and then lets the event push its Redis side through
 * SendRedisEvent. UpdateLoop holds registered ServiceObject instances and drives their one-time
 * Start call and repeated Update calls. AdapterSvr sets the static CurrInstance in its
 * constructor, so it must be constructed before anything uses AdapterSvr.CurrInstance. Its Init
 * registers AdapterSvrMgr and Retransmis with the update loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

#region BaseEvent
public class BaseEvent
{
    public readonly int id;            // 事件 ID
    public readonly int userid;        // 对象 User ID

    /// <summary>
    /// The single-argument constructor leaves userid at its default of 0.
    /// </summary>
    public BaseEvent(int _id)
    {
        id = _id;
    }

    public BaseEvent(int _id, int _userid)
    {
        id = _id;
        userid = _userid;
    }

    /// <summary>
    /// 将Redis发送事件放在此处
    /// </summary>
    public virtual void SendRedisEvent()
    {
    }
}
#endregion

#region EventLoop
/// <summary>
/// AdapterSvr主线程：负责协议发送，
/// Redis转发也在这执行
/// </summary>
public class EventLoop
{
    public int m_SvrID;
    /// <summary>
    /// Producers enqueue here through PostEvent and the consumer dequeues through GetEvent, so
    /// events come out in the order they were posted.
    /// </summary>
    public ConcurrentQueue<BaseEvent> m_events = new ConcurrentQueue<BaseEvent>();
    /// <summary>
    /// Maps an event id to a multicast delegate. ProcessEvent invokes it with the event as the only
    /// argument, so each registered delegate must take one parameter that the event can be passed
    /// as.
    /// </summary>
    private ConcurrentDictionary<int, Delegate> m_funs = new ConcurrentDictionary<int, Delegate>();

    /// <summary>
    /// A second registration for the same id is chained with Delegate.Combine, so both handlers
    /// run, in registration order, when that id is processed.
    /// </summary>
    public void AddEvent(int id, Delegate del)
    {
        if (!m_funs.ContainsKey(id))
        {
            m_funs[id] = del;
        }
        else
        {
            m_funs[id] = Delegate.Combine(m_funs[id], del);
        }
    }

    public void RemoveEvent(int id, Delegate del)
    {
        if (m_funs.ContainsKey(id))
        {
            // Delegate.Remove returns null once the last handler is gone, and the id is then
            // dropped so that ProcessEvent finds no entry for it.
            m_funs[id] = Delegate.Remove(m_funs[id], del);
            if (m_funs[id] == null)
            {
                Delegate temp;
                m_funs.TryRemove(id, out temp);
            }
        }
    }

    public void RemoveAllEvent(int id)
    {
        if (m_funs.ContainsKey(id))
        {
            m_funs[id] = null;
            Delegate temp;
            m_funs.TryRemove(id, out temp);
        }
    }

    /// <summary>
    /// Soft cap for PostEvent: once the queue reaches it, the oldest queued event is dropped before
    /// the new one is added.
    /// </summary>
    public const int MAX_QUE_EVENT_NUM = 10240;

    public void PostEvent(BaseEvent ev)
    {
        // Example: with 10240 events queued, the head is dequeued and logged, the new event is
        // enqueued, and the count stays at 10240.
        if (m_events.Count >= MAX_QUE_EVENT_NUM)
        {
            //--抛掉第一个事件
            BaseEvent throwevent = GetEvent();
            Logger.LogError(string.Format("Queue is Full, throw normal ev, svrid:{0} count:{1} throw_evid:{2}", m_SvrID, GetEventCount(), throwevent.id));

            //--增加丢错信息
            if (throwevent.id == (int)EventType.ToAdapterSvr_AddTranslatorEvent)
            {
                // For a dropped add event, the uid is read from the translator's m_data; a dropped
                // remove event carries its uid directly.
                var cast_ev = throwevent as ToAdapterSvr_AddTranslatorEvent;
                var cast_user = cast_ev.user as Translator;
                Logger.LogError(string.Format("ToAdapterSvr_AddTranslatorEvent abandon, svrid:{0} count:{1} evid:{2} uid:{3}", m_SvrID, GetEventCount(), cast_ev.id, cast_user.m_data.m_uid));
            }
            else if (throwevent.id == (int)EventType.ToAdapterSvr_DelTranslatorEvent)
            {
                var cast_ev = throwevent as ToAdapterSvr_DelTranslatorEvent;
                Logger.LogError(string.Format("ToAdapterSvr_DelTranslatorEvent abandon, svrid:{0} count:{1} evid:{2} uid:{3}", m_SvrID, GetEventCount(), cast_ev.id, cast_ev.uid));
            }
        }

        m_events.Enqueue(ev);
    }

    /// <summary>
    /// Returns null when the queue is empty.
    /// </summary>
    public BaseEvent GetEvent()
    {
        BaseEvent ev;
        if (m_events.TryDequeue(out ev))
        {
            return ev;
        }
        return null;
    }

    public int GetEventCount()
    {
        return m_events.Count;
    }

    /// <summary>
    /// A null event, or an id with no registered handler, is ignored. SendRedisEvent runs only
    /// after the handlers have run, and only when a handler exists. An exception thrown by a
    /// handler comes out of DynamicInvoke wrapped in TargetInvocationException, and SendRedisEvent
    /// is then skipped.
    /// </summary>
    public void ProcessEvent(BaseEvent ev)
    {
        Delegate fun = null;
        if (ev == null)
        {
            return;
        }
        try
        {
            if (m_funs.ContainsKey(ev.id))
            {
                fun = m_funs[ev.id];
            }
        }
        catch (System.Exception e)
        {
            Shell.LogError_Debug(LogType.Log_Other, 0, "事件ID : " + ev.id);
            Utility.PrintException(e);
            return;
        }
        if (fun != null)
        {
            fun.DynamicInvoke(ev);
            ev.SendRedisEvent();
        }
    }

    /// <summary>
    /// Returns the ids that currently have handlers, in the dictionary's enumeration order.
    /// </summary>
    public int[] GetAllDelegates()
    {
        List<int> keys = new List<int>();
        foreach (var item in m_funs)
        {
            keys.Add(item.Key);
        }
        return keys.ToArray();
    }

    /// <summary>
    /// 统计事件队列里面的内容
    /// </summary>
    /// <returns></returns>
    public Dictionary<int, int> Dump(int threshold = 100)
    {
        Dictionary<int, int> dict = new Dictionary<int, int>();
        // Copies the queue first, so the counting works on a snapshot while producers keep
        // enqueueing.
        foreach (BaseEvent ev in new List<BaseEvent>(m_events))
        {
            if (!dict.ContainsKey(ev.id))
            {
                dict.Add(ev.id, 0);
            }
            dict[ev.id] += 1;
        }

        foreach (var item in dict)
        {
            // Example: with the default threshold of 100, an id queued 150 times is logged and one
            // queued 99 times is not. Every id still appears in the returned counts.
            if (item.Value >= threshold)
                Shell.LogWarning_Debug(LogType.Log_Other, 0, "SvrID:{0} eventid:{1}\t\tcount:{2}", m_SvrID, item.Key, item.Value);
        }
        return dict;
    }
}
#endregion

#region UpdateLoop
/// <summary>
/// AdapterSvr Update主线程：负责协议组建，以及
/// Redis数据上下传，此线程是最密集的
/// </summary>
public class UpdateLoop
{
    // obj list containing all the server objects
    private IndexObjectContainer m_list = new IndexObjectContainer();

    /// <summary>
    /// Get service object with specific id
    /// </summary>
    /// <param name="objId"></param>
    /// <returns></returns>
    public ServiceObject GetObject(int objId)
    {
        // The cast holds for entries added through RegisterGameObject, which only accepts
        // ServiceObject.
        return (ServiceObject)m_list.GetGameObject(objId);
    }

    /// <summary>
    /// Register service object and cache in array list
    /// </summary>
    /// <param name="obj"></param>
    public int RegisterGameObject(ServiceObject obj)
    {
        // Returns the container's slot index. RemoveGameObject later removes by obj.InnerID, so
        // that field must hold this same index.
        return m_list.Add(obj);
    }

    /// <summary>
    /// Remove registered server object
    /// </summary>
    /// <param name="obj"></param>
    public void RemoveGameObject(ServiceObject obj)
    {
        // remove by id
        m_list.RemoveAt(obj.InnerID);
    }

    /// <summary>
    /// Update all objects and destroy 'destroyed' objects
    /// </summary>
    public void Update()
    {
        // Start runs on the first pass even for objects that are disabled or destroyed. Update
        // runs in that same pass, right after Start, when the object is enabled and not destroyed.
        foreach (ServiceObject obj in m_list.GetIterator())
        {
            // start obj if not
            if (obj.m_started == false)
            {
                obj.Start();
                obj.m_started = true;
            }

            // update if valid
            if (obj.m_destroyed == false && obj.m_enable == true)
            {
                obj.Update();
            }
        }
    }
}
#endregion

#region ServiceObject
/// <summary>
/// An object that a service's UpdateLoop starts once and then updates every pass while it is
/// enabled and not destroyed.
/// </summary>
public class ServiceObject : IIndexData
{
    /// <summary>
    /// Exposed as InnerIndex for the index container, and used by UpdateLoop.RemoveGameObject to
    /// find the object's slot.
    /// </summary>
    public int InnerID;
    public bool m_started = false;
    public bool m_destroyed = false;
    public bool m_enable = true;

    public int InnerIndex
    {
        get { return InnerID; }
        set { InnerID = value; }
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }
}

/// <summary>
/// A service object of AdapterSvr: its events go through AdapterSvr.
/// </summary>
public class AdapterServiceObject : ServiceObject
{
    public void PostEvent(int svcid, BaseEvent ev)
    {
        // The service id is passed through unchanged; other callers in this code pass -1.
        AdapterSvr.CurrInstance.PostEvent(svcid, ev);
    }
}
#endregion

#region AdapterSvr
/// <summary>
/// Service 0: its thread runs AdapterSvrMgr (translators, sending, link check) and Retransmis.
/// </summary>
public class AdapterSvr : BaseService
{
    public static AdapterSvr CurrInstance;

    public AdapterSvr()
    {
        // The most recently constructed instance wins. Retransmis and the channel handlers reach
        // the service through this field.
        CurrInstance = this;
    }

    public override void Init()
    {
        base.Init();
        // AdapterSvrMgr is initialised before it is registered. If Retransmis.Instance has not
        // been created yet, it is built here; its constructor registers handlers on CurrInstance,
        // which is already set by this point.
        AdapterSvrMgr.Instance.Init();
        m_updateLoop.RegisterGameObject(AdapterSvrMgr.Instance);
        m_updateLoop.RegisterGameObject(Retransmis.Instance);
    }
}
#endregion
