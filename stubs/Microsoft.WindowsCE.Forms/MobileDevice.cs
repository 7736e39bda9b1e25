// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms class MobileDevice. Only the
// Hibernate event (the device is low on memory) is given. It is raised on the UI thread when the
// process receives SIGUSR1, so it can be caused with: kill -USR1 <pid>
// The signal is caught with Mono.Unix.UnixSignal, so this needs Mono.
using System;
using System.Threading;
using System.Windows.Forms;
using Mono.Unix;
using Mono.Unix.Native;

namespace Microsoft.WindowsCE.Forms
{
    public sealed class MobileDevice
    {
        private static EventHandler HibernateHandlers;

        /// <summary>
        /// Hidden control made on the UI thread by the first subscriber; the signal thread raises
        /// Hibernate through its BeginInvoke.
        /// </summary>
        private static Control UiThread;

        private MobileDevice()
        {
        }

        /// <summary>
        /// The first handler must be added on the UI thread; that starts the signal watcher.
        /// </summary>
        public static event EventHandler Hibernate
        {
            add
            {
                if (UiThread == null)
                {
                    UiThread = new Control();
                    UiThread.Visible = false;
                    IntPtr Handle = UiThread.Handle;
                    Thread Watcher = new Thread(WatchSignal);
                    Watcher.IsBackground = true;
                    Watcher.Start();
                }
                HibernateHandlers += value;
            }
            remove
            {
                HibernateHandlers -= value;
            }
        }

        private static void WatchSignal()
        {
            UnixSignal Signal = new UnixSignal(Signum.SIGUSR1);
            while (true)
            {
                Signal.WaitOne();
                Signal.Reset();
                UiThread.BeginInvoke((MethodInvoker)RaiseHibernate);
            }
        }

        private static void RaiseHibernate()
        {
            EventHandler Handlers = HibernateHandlers;
            if (Handlers != null)
            {
                Handlers(null, EventArgs.Empty);
            }
        }
    }
}
