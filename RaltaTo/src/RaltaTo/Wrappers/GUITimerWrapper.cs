/*
 * Creates GUI timers built on Device.StartTimer. Each GuiTimer runs Loop, which raises Tick every
 * Interval until it sees a stop request. Stop only sets a flag, so the platform timer ends at its
 * next call without ticking. Changing Interval while running requests a stop and marks a restart,
 * and Loop then starts a fresh timer with the new interval.
 */
using System;
using Xamarin.Forms;

namespace RaltaTo.Wrappers
{
    public class GUITimerWrapper : SharpDepend.IGUITimerManager
    {
        public SharpDepend.IGuiTimer CreateTimer(string timerName)
        {
            return new GuiTimer(timerName);
        }

        class GuiTimer : SharpDepend.IGuiTimer
        {
            private bool mRunning;
            private bool mRequestStop;
            private bool mTimeHasChangedUnderRunning;

            private TimeSpan mInterval;
            private string mTimerName;
            public GuiTimer(string timerName)
            {}

            public TimeSpan Interval
            {
                get { return mInterval;}
                set
                {
                    mInterval = value;
                    if (mRunning)
                    {
                        // A running Device timer keeps its original period, so a change needs a
                        // restart. For example, going from 100 ms to 50 ms: the flag is set and a
                        // stop requested. At the next 100 ms call, Loop clears state, calls Start
                        // for a new 50 ms timer and ends the old one.
                        mTimeHasChangedUnderRunning = true; 
                        Stop();
                    }
                }
            }

            public event Action Tick;

            public void Start()
            {
                // While a restart is pending, Start leaves the flags alone, since Loop will
                // restart anyway.
                if (!mRunning)
                {
                    mRunning = true;
                    Device.StartTimer(Interval, Loop);
                }
                else if (!mTimeHasChangedUnderRunning)
                {
                    // The loop is still alive, so a pending stop is cancelled and it keeps running.
                    mRequestStop = false;
                }
            }

            public void Stop()
            {
                if (mRunning)
                {
                    mRequestStop = true;
                }
            }

            private bool Loop()
            {
                // Checked before Tick, so no tick fires once a stop has been seen.
                if (mRequestStop)
                {
                    mRequestStop = false;
                    mRunning = false;
                    if (mTimeHasChangedUnderRunning)
                    {
                        mTimeHasChangedUnderRunning = false;
                        // mRunning is already false, so Start takes its first branch and launches
                        // a new timer using the current Interval.
                        Start();
                    }
                    return false;
                }

                if (Tick != null)
                {
                    Tick();
                }
                // Returning true keeps Device.StartTimer calling Loop.
                return true;
            }
        }
    }
}
