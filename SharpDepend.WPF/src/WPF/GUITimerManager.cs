/*
 * Hands out GUI timers as wrappers over DispatcherTimer that raise a plain Tick event.
 */
using System;
using System.Windows.Threading;

namespace SharpDepend.WPF
{
    /// <summary>
    /// GUI timers on WPF's DispatcherTimer, so Tick runs on the thread that created the timer
    /// (the GUI thread).
    /// </summary>
    internal class GUITimerManager : IGUITimerManager
    {
        public IGuiTimer CreateTimer(string timerName = null)
        {
            return new GuiTimer(timerName);
        }

        private class GuiTimer : IGuiTimer
        {
            private DispatcherTimer mTimer;

            public GuiTimer(string timerName)
            {
                // The DispatcherTimer binds to the dispatcher of the thread running this
                // constructor, so Tick is raised on that thread. The name goes only into Tag.
                mTimer = new DispatcherTimer(DispatcherPriority.Normal);
                mTimer.Tag = timerName;
                mTimer.Tick += Timer_Tick;
            }

            public TimeSpan Interval
            {
                get { return mTimer.Interval; }
                set { mTimer.Interval = value; }
            }

            public event Action Tick;

            private void Timer_Tick(object sender, EventArgs e)
            {
                // A tick with no subscriber does nothing.
                Tick?.Invoke();
            }

            public void Start()
            {
                // Start uses whatever Interval was set before it; DispatcherTimer's default
                // interval is zero.
                mTimer.Start();
            }

            public void Stop()
            {
                mTimer.Stop();
            }
        }
    }
}
