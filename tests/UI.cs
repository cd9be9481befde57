using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    static class UI
    {
        /// <summary>Runs the form's message loop on a thread of its own; returns once it is shown.</summary>
        public static void Show(Form Window)
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            Window.Shown += (sender, e) => shown.Set();
            Thread ui = new Thread(() => Application.Run(Window));
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(10000), "the window did not open");
        }

        /// <summary>Runs the action on the form's thread and waits for it.</summary>
        public static void Run(Form Window, Action Action)
        {
            Window.Invoke(Action);
        }
    }
}
