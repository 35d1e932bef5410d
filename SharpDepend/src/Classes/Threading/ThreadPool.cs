/*
 * Runs posted actions in order on one worker thread per started pool, started through
 * Manager.ThreadManager. Start creates a RunningThread, AddPost hands actions to it, and Stop or
 * Dispose detaches it and wakes its loop so the loop ends. While not started, or after Stop,
 * AddPost does nothing with the action.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SharpDepend.Classes.Threading
{
    public sealed class ThreadPool : IDisposable
    {
        /// <summary>
        /// Incremented as each worker loop begins and decremented as it ends, so it counts the
        /// loops alive across all pools.
        /// </summary>
        public static int TotalRunningThreadPools { get; private set; }
		private RunningThread mRunning;
        private string mName;

        public ThreadPool(string name)
        {
            mName = name;
        }

        public void Start()
        {
            lock (this)
            {
                mRunning = new RunningThread(mName);
            }
        }

        public void Stop()
        {
			var old = mRunning;
			mRunning = null;

			if (old != null) old.Dispose();
		}

		public void AddPost(Action method)
        {
            if (mRunning != null) mRunning.AddPost(method);
        }

        public void Dispose()
        {
            Stop();
        }

        class RunningThread : IDisposable
        {
            private List<Action> mMethodsDoubleBuffered;
            private List<Action> mMethods;
            private ManualResetEvent mEvent;
            private bool mRunning;
            private string mName;
            
            internal RunningThread(string name)
            {
                mName = name;
                mMethodsDoubleBuffered = new List<Action>();
                mMethods = new List<Action>();
                // Created signaled, so the loop's first wait returns at once with an empty batch.
                mEvent = new ManualResetEvent(true);
                mRunning = true;

                Manager.ThreadManager.RunThread(name, ThreadLoop);
            }

            private void ThreadLoop()
            {
                TotalRunningThreadPools++;

                // This local copy never becomes null, so the loop ends through mRunning or the
                // null check on the field inside the lock.
                var mEvent = this.mEvent;
                var methods = mMethods;

                while (mEvent != null && this.mRunning)
                {
                    mEvent.WaitOne();

                    lock (this)
                    {
                        if (this.mEvent == null) break;

                        methods.AddRange(mMethodsDoubleBuffered);
                        mMethodsDoubleBuffered.Clear();

                        // Resetting inside the lock means a Set from AddPost cannot fall between
                        // moving the batch and the reset, where the wakeup would be lost.
                        mEvent.Reset();                        
                    }

                    // The batch runs outside the lock, so AddPost from other threads or from a
                    // running action does not block; each action is removed only after it returns.
                    while (methods.Count > 0)
                    {
                        methods[0].Invoke();
                        methods.RemoveAt(0);
                    }
                }

                if (mEvent != null) mEvent.Dispose();
                TotalRunningThreadPools--;
            }

            internal void AddPost(Action method)
            {
                lock (this)
                {
                    mMethodsDoubleBuffered.Add(method);
                    if (mEvent != null) mEvent.Set();
                }
            }

            public void Dispose()
            {
                lock (this)
                {
                    // Clearing the field and setting the event wakes the worker, which then sees
                    // the null field and leaves; actions still in the posting buffer are not run.
                    mRunning = false;

                    var mEvent = this.mEvent;
                    this.mEvent = null;
                    mEvent.Set();
                }
            }
        }
    }
}
