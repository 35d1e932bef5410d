/*
 * Runs actions on the thread that created the Dispatcher. InvokeOnMainThread calls the action at
 * once when already on that thread, and otherwise queues it under a lock. Once Start is called, a
 * GUI timer ticking every msInterval milliseconds drains the queue on the creating thread. Stop
 * halts the timer and leaves queued actions waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharpDepend.Classes.ProfileredDatatypes.Collections.Generic;

namespace SharpDepend.Classes.Threading
{
    public class Dispatcher
    {
        private IGuiTimer mTimer;
        private Queue<Action> mQueueGuiDelegates;

        public int ContextThreadId { get; private set; }
        public int CurrentThreadId { get { return Thread.CurrentThread.ManagedThreadId; } }
        public bool IsContextThreadNow { get { return this.ContextThreadId == this.CurrentThreadId; } }

		public Dispatcher()
            : this(100)
        {

        }

        public Dispatcher(int msInterval)
        {
            mQueueGuiDelegates = new Queue<Action>();
            this.ContextThreadId = Thread.CurrentThread.ManagedThreadId;

            this.mTimer = Manager.GUITimerManager.CreateTimer("Dispatcher");

            mTimer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
            mTimer.Tick += Timer_Tick;
        }

        private void Timer_Tick()
        {
            // The tick must arrive on the creating thread; otherwise it throws before running
            // anything.
            if (!this.IsContextThreadNow) throw new InvalidOperationException("Dispatcher instace must be created from main thread.");

            // The lock is held while the actions run, so threads queuing meanwhile wait until the
            // batch is done.
            lock (this)
            {
                while (this.mQueueGuiDelegates.Count > 0)
                {
                    var method = this.mQueueGuiDelegates.Dequeue();
					method();
                }
			}
        }

        public void Start()
        {
            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        public void InvokeOnMainThread(Action method)
        {
            if (IsContextThreadNow)
            {
                method();
            }
            else
            {
                lock (this)
                {
                    this.mQueueGuiDelegates.Enqueue(method);
                }
            }
        }
    }
}
