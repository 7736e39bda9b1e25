using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValteTia.Tests
{
    /// <summary>
    /// One Windows Forms thread for every test, with the one main form the program allows, made
    /// as Program.Main makes it. Message boxes are answered from a timer on that thread, and
    /// their texts are kept in Messages.
    /// </summary>
    public static class Ui
    {
        private static Control Invoker;
        private static System.Windows.Forms.Timer BoxTimer;
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.OK;
        private static FormMain FMain;
        private static string FStartText;
        private static string[] FStartMessages;

        public static FormMain Main { get { Start(); return FMain; } }
        /// <summary>What the Versions tab showed when the main form was made.</summary>
        public static string StartText { get { Start(); return FStartText; } }
        /// <summary>The message boxes shown while the main form was made.</summary>
        public static string[] StartMessages { get { Start(); return FStartMessages; } }

        private static void Start()
        {
            if (Invoker != null) return;
            ManualResetEvent Ready = new ManualResetEvent(false);
            Thread Thread = new Thread(() =>
            {
                Invoker = new Control();
                IntPtr Handle = Invoker.Handle;
                BoxTimer = new System.Windows.Forms.Timer { Interval = 50 };
                BoxTimer.Tick += AnswerMessageBoxes;
                BoxTimer.Start();
                Ready.Set();
                Application.Run();
            });
            Thread.IsBackground = true;
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            Ready.WaitOne();
            Run(() =>
            {
                string Bookmarks = Path.Combine(DBConfiguration.UDPath, DBConfiguration.BookmarkDirectory);
                foreach (string Settings in Directory.GetFiles(Bookmarks, "*.Usr"))
                    File.Delete(Settings);
                FMain = new FormMain();
                FMain.Show();
                FStartText = ShownText(WindowId.FirstWindowId);
            });
            Pump();
            FStartMessages = Messages.ToArray();
        }

        private static void AnswerMessageBoxes(object Sender, EventArgs E)
        {
            foreach (Form Box in new List<Form>(Application.OpenForms.Cast()))
                if (Box.GetType().Name == "MessageBoxForm")
                {
                    FieldInfo Text = Box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add(Box.Text + ": " + Text.GetValue(Box));
                    Box.DialogResult = Answer;
                    Box.Close();
                }
        }

        private static IEnumerable<Form> Cast(this FormCollection Forms)
        {
            foreach (Form Form in Forms) yield return Form;
        }

        public static void Run(Action Action)
        {
            Start();
            Exception Failure = null;
            Invoker.Invoke((MethodInvoker)(() =>
            {
                try { Action(); }
                catch (Exception X) { Failure = X; }
            }));
            if (Failure != null) throw new Exception("On the forms thread", Failure);
        }

        public static T Run<T>(Func<T> Function)
        {
            T Result = default(T);
            Run(() => { Result = Function(); });
            return Result;
        }

        /// <summary>Delivers what was posted, as the message loop would.</summary>
        public static void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                Run(() => Application.DoEvents());
                Thread.Sleep(20);
            }
        }

        /// <summary>The text that the window's Paint made to show, as laid out for the canvas.</summary>
        public static string ShownText(WindowId Window)
        {
            Paint Paint = Main.FindPaintClass(Window);
            FieldInfo Text = typeof(Paint).GetField("ChapterText", BindingFlags.NonPublic | BindingFlags.Instance);
            return Text.GetValue(Paint).ToString();
        }

        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>A field of the object, of its own class or a base class.</summary>
        public static object Get(object Target, string Name)
        {
            for (Type T = Target.GetType(); T != null; T = T.BaseType)
            {
                FieldInfo F = T.GetField(Name, Any);
                if (F != null) return F.GetValue(Target);
            }
            return null;
        }

        public static void Call(object Target, string Name, params object[] Arguments)
        {
            Target.GetType().GetMethod(Name, Any).Invoke(Target, Arguments);
        }

        private static Control Focused(Control Parent)
        {
            foreach (Control C in Parent.Controls)
            {
                Control Inner = C.Focused ? C : Focused(C);
                if (Inner != null) return Inner;
            }
            return null;
        }

        /// <summary>
        /// A key pressed on the main window, delivered as the message loop delivers it: to the
        /// control that has the focus, through its dialog keys first. With no control focused it
        /// goes nowhere.
        /// </summary>
        public static void Press(Keys Key)
        {
            Run(() =>
            {
                Control Control = Focused(Main);
                if (Control == null) return;
                Message M = Message.Create(Control.Handle, 0x100, (IntPtr)Key, IntPtr.Zero);
                if (Control.PreProcessControlMessage(ref M) != PreProcessControlState.MessageProcessed)
                    typeof(Control).GetMethod("WndProc", Any).Invoke(Control, new object[] { M });
            });
            Pump();
        }

        /// <summary>
        /// Taps the canvas on the first painted run at or after the text, as a finger would:
        /// mouse down and up on the main form's canvas. The right button stands for press-and-hold.
        /// </summary>
        public static void Tap(WindowId Window, string What, MouseButtons Button = MouseButtons.Left)
        {
            Run(() =>
            {
                Paint Paint = Main.FindPaintClass(Window);
                object Box = Get(Paint, "TextBoxEx") ?? Get(Paint, "TextBox");
                int At = Get(Box, "Text").ToString().IndexOf(What);
                Assert.True(At >= 0, What);
                foreach (object Control in (System.Collections.IList)Get(Box, "TextControl"))
                    if ((int)Get(Control, "SelStart") >= At)
                    {
                        MouseEventArgs E = new MouseEventArgs(Button, 1, (short)Get(Control, "X") + 1, (short)Get(Control, "Y") + 1, 0);
                        Call(Main, "Canvas_MouseDown", Main.Canvas, E);
                        Call(Main, "Canvas_MouseUp", Main.Canvas, E);
                        return;
                    }
                Assert.Fail("not painted: " + What);
            });
            Pump();
        }
    }
}
