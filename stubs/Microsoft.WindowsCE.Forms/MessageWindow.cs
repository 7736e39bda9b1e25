// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms class MessageWindow: a hidden
// window that receives messages in WndProc. Messages are carried by the stand-in itself rather than
// by the native message queue: PostMessage queues one on the UI thread, SendMessage delivers it at
// once. A message whose HWnd is a MessageWindow's goes to its WndProc; one whose HWnd is a Windows
// Forms control's goes to that control's own WndProc.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        /// <summary>
        /// Live message windows by handle.
        /// </summary>
        private static Dictionary<IntPtr, MessageWindow> Windows = new Dictionary<IntPtr, MessageWindow>();

        /// <summary>
        /// Hidden control made on the UI thread; every posted message is queued through its
        /// BeginInvoke, so all of them are delivered on that thread in the order posted.
        /// </summary>
        private static Control Pump;

        private static MethodInfo ControlWndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        private Control Window;

        /// <summary>
        /// Must be made on the UI thread, as its hidden window and the message pump belong to the
        /// thread that makes them.
        /// </summary>
        public MessageWindow()
        {
            Window = MakeHiddenControl();
            Windows[Window.Handle] = this;
            if (Pump == null)
            {
                Pump = MakeHiddenControl();
            }
        }

        public IntPtr Hwnd
        {
            get { return Window.Handle; }
        }

        public string Text
        {
            get { return Window.Text; }
            set { Window.Text = value; }
        }

        /// <summary>
        /// Handles a message sent or posted to Hwnd. The default does nothing.
        /// </summary>
        protected virtual void WndProc(ref Message m)
        {
        }

        /// <summary>
        /// Queues m and returns; it is delivered later on the UI thread.
        /// </summary>
        public static void PostMessage(ref Message m)
        {
            if (Pump == null)
            {
                Pump = MakeHiddenControl();
            }
            Message Posted = m;
            Pump.BeginInvoke((MethodInvoker)delegate { Deliver(Posted); });
        }

        /// <summary>
        /// Delivers m at once, returning after it has been handled.
        /// </summary>
        public static void SendMessage(ref Message m)
        {
            Deliver(m);
        }

        public void Dispose()
        {
            if (Window != null)
            {
                Windows.Remove(Window.Handle);
                Window.Dispose();
                Window = null;
            }
        }

        private static Control MakeHiddenControl()
        {
            Control Result = new Control();
            Result.Visible = false;
            // Reading Handle makes the window on this thread.
            IntPtr Handle = Result.Handle;
            return Result;
        }

        private static void Deliver(Message m)
        {
            MessageWindow Target;
            if (Windows.TryGetValue(m.HWnd, out Target))
            {
                Target.WndProc(ref m);
            }
            else
            {
                Control Ctl = Control.FromHandle(m.HWnd);
                if (Ctl != null && !Ctl.IsDisposed)
                {
                    // Control.WndProc is protected; calling it through reflection still reaches the
                    // control's own override.
                    System.Windows.Forms.Message WinMsg = System.Windows.Forms.Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
                    ControlWndProc.Invoke(Ctl, new object[] { WinMsg });
                }
            }
        }
    }
}
