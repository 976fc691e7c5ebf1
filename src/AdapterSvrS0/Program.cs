/*
 * Starts the adapter server process. It first makes sure only one instance runs, then reads the
 * window mode from the arguments and sets up the console and the process priority. It then builds
 * and starts the services through ServiceManager. After that the main thread only checks once a
 * second whether a process with a fixed name exists, and ends this program once that process is
 * gone. A console close event runs CloseServer, which posts a quit event to each registered
 * service and waits until all of their threads have stopped.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace AdapterSvrS0
{
    class Program
    {
        // Declare the SetConsoleCtrlHandler function
        // as external and receiving a delegate.
        [DllImport("Kernel32")]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);
        // A delegate type to be used as the handler routine
        // for SetConsoleCtrlHandler.
        private delegate bool ConsoleCtrlDelegate(int dwCtrlType);
        // Kernel32 keeps only a pointer to the handler: this field keeps the delegate from being collected.
        private static ConsoleCtrlDelegate s_ctrlHandler = new ConsoleCtrlDelegate(HandlerRoutine);
        // The control message sent to the handler routine
        // when the console is closed.
        private const int CTRL_CLOSE_EVENT = 2;
        //Import this function to handle Console commands.
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetStdHandle(int nStdHandle);
        [DllImport("kernel32.dll")]
        static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);
        [DllImport("kernel32.dll")]
        static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);
        static void Main(string[] args)
        {
            // Reading this static field runs SingleProcess's static initializer, which takes the
            // named mutex or kills this process if another instance already holds it, so a second
            // instance stops before it changes the console or starts any services.
            SingleProcess s = SingleProcess.singleProcess;

            // Stays 0 when no "show:" argument is given; the last "show:" argument wins, so
            // "show:1 show:5" gives 5.
            int showWindow = 0;
            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // Arguments take the form "show:N", with N defaulting to 0, also when N is not
                    // a number.
                    string[] tmpList = args[i].Split(new char[1] { ':' });
                    if (tmpList.Length == 2)
                    {
                        if (tmpList[0] == "show")
                        {
                            int.TryParse(tmpList[1], out showWindow);
                        }
                    }
                }
            }

            // Registers the code-pages provider so that GetEncoding(936) on the next line can find
            // a code page that .NET does not include by default; without it that call throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Console.OutputEncoding = System.Text.Encoding.GetEncoding(936);
            // Makes relative paths used later resolve against the executable's folder rather than
            // the folder the process was launched from.
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            // The handler is registered before any service starts, so closing the window at any
            // later point goes through CloseServer.
            SetConsoleCtrlHandler(s_ctrlHandler, true);
            DisableEditConsole();

            //更改进程模式为实时模式
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

            //设置窗口展示模式
            Common.ShowWindow(Common.GetConsoleWindow(), showWindow);

            CrashReportManager.InitCrashReport();

            // Init fills and initialises the service slots and Run then starts one thread per
            // filled slot, so Init must come first.
            ServiceManager tmpMgr = ServiceManager.Instance;
            tmpMgr.Init();
            tmpMgr.Run();

            // Main never returns: once no process with the watched name is found, it calls
            // Common.KillProcess with this program's own name.
            while (true)
            {
                Thread.Sleep(1000);
                if (Common.IsExistProcess("PelsaNoEngine") == false)
                {
                    Common.KillProcess("AdapterSvrS0");
                }
            }
        }

        /// <summary>
        /// Returns true for every control type, so Windows treats each event as handled; only the
        /// close event does any work, and it blocks until CloseServer has seen every service thread
        /// stop.
        /// </summary>
        static bool HandlerRoutine(int CtrlType)
        {
            switch (CtrlType)
            {
                case CTRL_CLOSE_EVENT:
                    CloseServer();
                    break;
                default:
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Handle -10 is the standard input handle; clearing mode bit 0x40 turns off quick-edit
        /// mode, so a mouse selection in the window cannot pause console output and stall the
        /// threads that write to it.
        /// </summary>
        private static void DisableEditConsole()
        {
            IntPtr ptr = GetStdHandle(-10);
            GetConsoleMode(ptr, out uint mode);
            mode &= ~(uint)0x40;
            SetConsoleMode(ptr, mode);
        }

        /// <summary>
        /// Works in two phases. First a quit event goes to each non-null slot; index i is also that
        /// service's own id, so PostEvent queues it on that service's own loop. Then the method
        /// polls every 10 ms, with no timeout, until every such service's thread reports Stopped.
        /// </summary>
        public static void CloseServer()
        {
            BaseService[] tmpServices = ServiceManager.Instance.m_svcArr;
            for (int i = 0; i < tmpServices.Length; i++)
            {
                if (tmpServices[i] != null)
                {
                    ServiceManager.Instance.m_svcArr[i].PostEvent(i, new ToAllSvr_QuitThread_Event());
                }
            }
            Console.WriteLine("正在等待各线程关闭...");
            while (true)
            {
                bool isAllClosed = true;
                for (int i = 0; i < tmpServices.Length; i++)
                {
                    if (tmpServices[i] != null && tmpServices[i].m_thread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        isAllClosed = false;
                        break;
                    }
                }
                if (isAllClosed == true)
                {
                    Console.WriteLine("服务器退出");
                    return;
                }
                Thread.Sleep(10);
            }
        }
    }
}
