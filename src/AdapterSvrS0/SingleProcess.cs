/*
 * Holds a named mutex, created when the static field is first read, so only one process of this
 * name runs; any later instance kills itself.
 */
using System.Threading;
using System.Diagnostics;

namespace AdapterSvrS0
{
    public class SingleProcess
    {
        Mutex m_mutex;

        public SingleProcess()
        {
            bool hasHandle = false;
            m_mutex = new Mutex(true, "AdapterSvrS0", out hasHandle);
            if (!hasHandle)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        public static SingleProcess singleProcess = new SingleProcess();
    }
}
