/*
 * Creates repeating UI timers that raise Tick on the thread whose Looper owns their Handler. Each
 * timer reschedules itself with PostDelayed after every tick until a stop request is seen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace SharpDepend.Android
{
    internal class GUITimerManager : IGUITimerManager
    {
        class GuiTImer : IGuiTimer
        {
            #region IGuiTimer Members

            Handler mHandler;
            bool mRequestStop = false;
            bool mRunning = false;
            string mTimerName;
            public GuiTImer(string timerName)
            {
                mTimerName = timerName;
                // new Handler() binds to the calling thread's Looper, so a timer must be created
                // on a thread that has one.
                mHandler = new Handler();
            }

            public TimeSpan Interval
            {
                get;
                set;
            }

            public event Action Tick;

            /// <summary>
            /// If a stop is pending but the posted callback has not run yet, Start only clears the
            /// request. The existing chain then continues, and no second chain is posted.
            /// </summary>
            public void Start()
            {
                mRequestStop = false;
                if (mRunning)
                    return;
                mRunning = true;
                mHandler.PostDelayed(NextCall, (long)Interval.TotalMilliseconds);
            }

            public void Stop()
            {
                // Takes effect at the next scheduled callback, which returns without raising Tick.
                mRequestStop = true;
            }

            void NextCall()
            {
                if (mRequestStop)
                {
                    mRunning = false;
                    return;
                }

                if (Tick != null)
                    Tick();
                // Interval is read at each post, so a change applies from the next delay onward.
                mHandler.PostDelayed(NextCall, (long)Interval.TotalMilliseconds);
            }

            #endregion
        }

        #region IGUITimerManager Members

        public IGuiTimer CreateTimer(string timerName)
        {
            return new GuiTImer(timerName);
        }

        #endregion
    }
}
