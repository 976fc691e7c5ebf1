/*
 * Runs each service on its own thread around an event loop and an update loop, and keeps all
 * services in one fixed array indexed by service id. ServiceManager.Init puts AdapterSvr at id 0
 * and initialises every filled slot; Run then starts a background thread for each service, which
 * runs WorkProc. Services talk to each other through PostEvent, and handler registrations are
 * reported to AdapterSvr. Shell prints coloured console lines under a lock.
 */
using System;

using System.Threading;

public abstract class BaseService
{
    protected int m_serviceID;
    public Thread m_thread;
    protected string m_serviceName = "BaseService";
    protected float deltaTime;

    public string SvcName
    {
        get { return this.m_serviceName; }
        set { this.m_serviceName = value; }
    }

    public int SvcID
    {
        get { return this.m_serviceID; }
        // Also sets the event loop's id, so the two always match; AddService sets it to the slot
        // index.
        set
        {
            m_serviceID = value;
            this.m_eventLoop.m_SvrID = value;
        }
    }

    public EventLoop m_eventLoop = new EventLoop();
    public UpdateLoop m_updateLoop = new UpdateLoop();

    protected ServiceManager m_svcmgr;

    public BaseService()
    {
    }

    public virtual void Init()
    {
        m_svcmgr = ServiceManager.Instance;
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Registers the handler locally, then tells AdapterSvr (id 0) which service handles this proto
    /// id; with remove_old set, every earlier handler for the id is dropped first.
    /// </summary>
    public void AddEvent(int id, Delegate del,bool remove_old = false)
    {
        if(remove_old)
        {
            this.RemoveAllEvent(id);
        }
        this.m_eventLoop.AddEvent(id, del);
        ToAdapterSvr_RegisterEventSvcID_Event ev = new ToAdapterSvr_RegisterEventSvcID_Event();
        ev.protoid = id;
        ev.svcid = m_serviceID;
        PostEvent(ServiceID.AdapterSvr, ev);
    }

    public void RemoveEvent(int id, Delegate del)
    {
        this.m_eventLoop.RemoveEvent(id, del);
    }

    public void RemoveAllEvent(int id)
    {
        this.m_eventLoop.RemoveAllEvent(id);
    }

    /// <summary>
    /// Ids -1 and this service's own id go onto this loop. Any other id is forwarded to that
    /// service, whose own id then matches, so the event is queued on the target's loop. An empty
    /// slot throws.
    /// </summary>
    public void PostEvent(int svcid, BaseEvent ev)
    {
        if (svcid == -1 || svcid == this.m_serviceID)
        {
            this.m_eventLoop.PostEvent(ev);
        }
        else
        {
            m_svcmgr.m_svcArr[svcid].PostEvent(svcid, ev);
        }
    }

    public float DeltaTime
    {
        get { return deltaTime; }
    }

    public void PostProto(BaseEvent ev)
    {
        PostEvent(ServiceID.AdapterSvr, ev);
    }

    /// <summary>
    /// Awake and Start run on the service thread before the first update; OnCloseService and the
    /// exit trace run only once RunUpdateLoop returns.
    /// </summary>
    public virtual void WorkProc()
    {
        this.Awake();
        this.Start();
        this.RunUpdateLoop();
        this.OnCloseService();
        Common._Trace(String.Format("{0} Thread Exit",this.GetType().Name));
    }

    /// <summary>
    /// Each pass runs one update tick, then drains the whole event queue. When the queue is empty
    /// it sleeps 1 ms on about one pass in a thousand. deltaTime is the pass length times 0.001, so
    /// a difference of 16 timestamp units gives 0.016.
    /// </summary>
    public virtual void RunUpdateLoop()
    {
        Random tmpRandom = new Random();
        while (true)
        {
            long currentTimeStamp = Common.GetCurrTimeStamp(1);
            m_updateLoop.Update();
            while (true)
            {
                BaseEvent ev = this.m_eventLoop.GetEvent();
                if (ev == null)
                {
                    if (tmpRandom.Next(1000) == 0)
                        Thread.Sleep(1);
                    break;
                }
                this.m_eventLoop.ProcessEvent(ev);
            }
            long lastendtimestamp = Common.GetCurrTimeStamp(1);
            deltaTime = (lastendtimestamp - currentTimeStamp) * 0.001f;
        }
    }

    public virtual void OnCloseService()
    {

    }
}
public class ServiceID
{
    public const int AdapterSvr = 0;
}
public class ServiceManager
{
    static ServiceManager m_instance;

    public const int MAX_SERVICE = 100;

    /// <summary>
    /// A service id is its index in this array, so ids must be from 0 to 99.
    /// </summary>
    public BaseService[] m_svcArr = new BaseService[MAX_SERVICE];

    private ServiceManager()
    {
    }

    /// <summary>
    /// Created lazily without a lock; the first read happens on the main thread in Program.Main,
    /// before any service thread exists.
    /// </summary>
    public static ServiceManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ServiceManager();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Reads m_instance directly, so it works only after Instance has been read once; an empty slot
    /// gives null.
    /// </summary>
    public static BaseService GetService(int svcid)
    {
        return m_instance.m_svcArr[svcid];
    }

    public void PreInit()
    {

    }

    /// <summary>
    /// AdapterSvr is added before the loop, so it is initialised like any other slot, in index
    /// order.
    /// </summary>
    public void Init()
    {
        AddService(ServiceID.AdapterSvr, new AdapterSvr());
        for (int i = 0; i < m_svcArr.Length; i++)
        {
            if (m_svcArr[i] != null)
            {
                m_svcArr[i].Init();
            }
        }
    }

    public void AddService(int svcid, BaseService svc)
    {
        this.m_svcArr[svcid] = svc;
        svc.SvcID = svcid;
        svc.SvcName = svc.GetType().Name;
    }

    public void Run()
    {
        for (int i = 0; i < m_svcArr.Length; i++)
        {
            if (m_svcArr[i] != null)
            {
                Thread tmpThread = new Thread(new ThreadStart(m_svcArr[i].WorkProc));
                // m_thread is set before Start so that CloseServer can check every running
                // service's thread state; background threads do not keep the process alive.
                m_svcArr[i].m_thread = tmpThread;
                tmpThread.IsBackground = true;
                tmpThread.Start();
            }
        }
    }
}

namespace AdapterSvrS0
{
    /// <summary>
    /// Console output for operators: one line per call, coloured by level and tagged with the
    /// LogTypeDescription text of its type. The file log goes through Logger.
    /// </summary>
    public static class Shell
    {
        static object m_lock = new object();

        public static void LogError_Debug(LogType type, int id, string format, params object[] args)
        {
            WriteLine(ConsoleColor.Red, type, id, format, args);
        }

        public static void LogWarning_Debug(LogType type, int id, string format, params object[] args)
        {
            WriteLine(ConsoleColor.Yellow, type, id, format, args);
        }

        public static void LogInfo_Debug(LogType type, int id, string format, params object[] args)
        {
            WriteLine(ConsoleColor.Gray, type, id, format, args);
        }

        public static void LogSuc_Debug(LogType type, int id, string format, params object[] args)
        {
            WriteLine(ConsoleColor.Green, type, id, format, args);
        }

        static void WriteLine(ConsoleColor color, LogType type, int id, string format, object[] args)
        {
            // Without args the text is printed as is, so braces in it need no escaping.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            // The lock keeps the colour change, the line and the reset together, so lines from
            // different threads cannot take each other's colour.
            lock (m_lock)
            {
                Console.ForegroundColor = color;
                // The numeric value of type is used as the index into LogTypeDescription.TxtArray.
                Console.WriteLine("[{0}][{1}] {2}", LogTypeDescription.TxtArray[(int)type], id, text);
                Console.ResetColor();
            }
        }
    }
}
