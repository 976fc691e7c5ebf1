using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Fires after interval seconds of ticked time, count times (-1: without end). After each firing
/// the owner calls Reset: Reset(false) uses up one firing and rearms the timer, Reset(true) stops it.
/// </summary>
public class Timerr
{
    private float m_interval;
    private long m_count;
    private float m_elapsed;
    private bool m_active;

    public void Init(float interval, long count)
    {
        m_interval = interval;
        m_count = count;
        m_elapsed = 0f;
        m_active = false;
    }

    public void Tick(float dt)
    {
        if (m_active || m_count == 0)
        {
            return;
        }
        m_elapsed += dt;
        if (m_elapsed >= m_interval)
        {
            m_active = true;
        }
    }

    public bool isActive()
    {
        return m_active;
    }

    public bool isEnded()
    {
        return m_count == 0;
    }

    public void Reset(bool stop)
    {
        m_active = false;
        m_elapsed = 0f;
        if (m_count > 0)
        {
            m_count--;
        }
        if (stop)
        {
            m_count = 0;
        }
    }
}

/// <summary>
/// Timers on wall-clock time, added from any thread and run by the thread that calls Update.
/// The callback gets the timer id and how many times it has been called; its result is not used.
/// </summary>
public class TimerMgrShared
{
    private class TimerItem
    {
        public int id;
        public Timerr timer = new Timerr();
        public long callcount;
        public Func<int, long, int> callback;
    }

    private List<TimerItem> m_timers = new List<TimerItem>();
    private Stopwatch m_clock = Stopwatch.StartNew();
    private double m_last = 0;

    public void AddTimer(int id, float interval, long count, Func<int, long, int> callback)
    {
        TimerItem item = new TimerItem();
        item.id = id;
        item.timer.Init(interval, count);
        item.callback = callback;
        lock (m_timers)
        {
            m_timers.Add(item);
        }
    }

    public void Update()
    {
        double now = m_clock.Elapsed.TotalSeconds;
        float dt = (float)(now - m_last);
        m_last = now;

        List<TimerItem> fired = new List<TimerItem>();
        lock (m_timers)
        {
            foreach (var item in m_timers)
            {
                item.timer.Tick(dt);
                if (item.timer.isActive())
                {
                    item.timer.Reset(false);
                    fired.Add(item);
                }
            }
            m_timers.RemoveAll(item => item.timer.isEnded());
        }

        // Callbacks run outside the lock, so they may add timers.
        foreach (var item in fired)
        {
            item.callcount++;
            item.callback(item.id, item.callcount);
        }
    }
}
