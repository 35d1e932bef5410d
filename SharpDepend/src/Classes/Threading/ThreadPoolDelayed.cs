/*
 * Runs posted actions on a thread started through Manager.ThreadManager.RunThread, each action
 * only once its start time has passed. AddPost stamps the action with DateTime.Now plus the delay,
 * puts it in a shared buffer under the lock and signals the event. The loop wakes on that signal
 * or on a timeout, moves the buffer into its own list under the lock, then runs the due actions
 * outside the lock. It sets the next timeout to the nearest pending start time. Stop and Dispose
 * clear the running thread, which wakes the loop so it exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SharpDepend.Classes.Threading
{
    /// <summary>
    /// Like ThreadPool but each post carries a start time.
    /// </summary>
    public sealed class ThreadPoolDelayed : IDisposable
    {
        /// <summary>
        /// Counts loops of this class alone: it rises when a loop starts and falls when it exits.
        /// </summary>
        public static int TotalRunningThreadPools { get; private set; }
		private RunningThread mRunning;

        public void Start()
        {
            lock (this)
            {
                mRunning = new RunningThread();
            }
        }

        public void Stop()
        {
            // The field is cleared before disposing, so an AddPost after this point sees null and
            // drops its action.
            var old = mRunning;
            mRunning = null;

            if (old != null) old.Dispose();
        }

        public void AddPost(Action method, TimeSpan delay)
        {
            if (mRunning != null) mRunning.AddPost(method, delay);
        }

        public void Dispose()
        {
            Stop();
        }

        struct DelayedMethod
        {
            public DateTime ToStart;
            public Action Method;
        }

        /// <summary>
        /// One background thread; Dispose signals and stops it.
        /// </summary>
        class RunningThread : IDisposable
        {
            private List<DelayedMethod> mDelayedMethodsDoubleBuffered;
            private List<DelayedMethod> mDelayedMethods;
            private ManualResetEvent mEventDelayed;
            private bool mRunning;

            internal RunningThread()
            {
                mDelayedMethodsDoubleBuffered = new List<DelayedMethod>();
                mDelayedMethods = new List<DelayedMethod>();
                mEventDelayed = new ManualResetEvent(true);
                mRunning = true;

                // The constructor starts the loop at once, so the lists and event must be set
                // before this call.
                Manager.ThreadManager.RunThread("ThreadPool delayed", ThreadLoopDelayed);
            }

            private void ThreadLoopDelayed()
            {
                TotalRunningThreadPools++;
                var mEvent = this.mEventDelayed;
                var delayedMethods = this.mDelayedMethods;
                // Although the wait starts as infinite, the event starts signalled, so the first
                // WaitOne returns at once.
                int wait = Timeout.Infinite;

                while (mEvent != null && this.mRunning)
                {
                    mEvent.WaitOne(wait);

                    lock (this)
                    {
                        if (this.mEventDelayed == null) break;

                        delayedMethods.AddRange(mDelayedMethodsDoubleBuffered);
                        mDelayedMethodsDoubleBuffered.Clear();

                        // The reset happens inside the lock after the buffer is emptied, so a post
                        // made after the lock is released signals the event again and is not lost.
                        mEvent.Reset();
                    }

                    // Only actions whose ToStart has passed run; the rest wait for the next wake.
                    wait = Timeout.Infinite;
                    for (int i = 0; i < delayedMethods.Count; )
                    {
                        DateTime now = DateTime.Now;
                        if (delayedMethods[i].ToStart > now)
                        {
                            // Rounds up so the loop never wakes before the start time: 1.2 ms
                            // ahead gives 2. Delays past int.MaxValue ms are capped, and the loop
                            // recomputes on waking.
                            int ms = (int)Math.Min(Math.Ceiling((delayedMethods[i].ToStart - now).TotalMilliseconds), int.MaxValue);
                            if (wait == Timeout.Infinite || ms < wait) wait = ms;
                            ++i;
                            continue;
                        }
                        try
                        {
                            delayedMethods[i].Method();
                        }
                        catch (Exception e)
                        {
                            // A failing action is logged and removed, so the rest of the batch
                            // still runs.
                            Log.Error(this, e.Message);
                        }
                        // The index is not advanced, because removal shifts the next action into
                        // slot i.
                        delayedMethods.RemoveAt(i);
                    }
                }

                if (mEvent != null) mEvent.Dispose();
                TotalRunningThreadPools--;
            }

            internal void AddPost(Action method, TimeSpan delay)
            {
                lock (this)
                {
                    mDelayedMethodsDoubleBuffered.Add(new DelayedMethod
                    {
                        Method = method,
                        ToStart = DateTime.Now + delay
                    });

					if (mEventDelayed != null) mEventDelayed.Set();
                }
            }

            internal void ManuallySetPost()
            {
                mEventDelayed.Set();
            }

            public void Dispose()
            {
                lock (this)
                {
                    this.mRunning = false;

                    var mEventDelayed = this.mEventDelayed;
                    this.mEventDelayed = null;
                    // Signalling after nulling the field wakes the loop, and the null check under
                    // the lock then ends it.
                    mEventDelayed.Set();
                }
            }
        }
    }
}
