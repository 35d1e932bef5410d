// Stand-in for Android.OS.Looper (Mono.Android): the message loop of a thread, a queue of timed
// callbacks that Loop() runs on the thread that loops it until Quit().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly Stopwatch sClock = Stopwatch.StartNew();
        static readonly Looper sMainLooper = new Looper(Thread.CurrentThread);

        [ThreadStatic]
        static Looper sMyLooper;

        readonly List<KeyValuePair<long, Action>> mQueue = new List<KeyValuePair<long, Action>>();
        bool mQuit;

        Looper(Thread thread)
        {
            Thread = thread;
        }

        /// <summary>
        /// The thread this looper runs on (the main looper's is the thread that last called
        /// PrepareMainLooper).
        /// </summary>
        public Thread Thread { get; private set; }

        public static Looper MainLooper
        {
            get { return sMainLooper; }
        }

        public static Looper MyLooper()
        {
            if (sMyLooper == null && sMainLooper.Thread == Thread.CurrentThread)
                return sMainLooper;
            return sMyLooper;
        }

        public static void Prepare()
        {
            sMyLooper = new Looper(Thread.CurrentThread);
        }

        /// <summary>
        /// Makes the calling thread the main (UI) thread, as Android's process start does, with
        /// the main thread's SynchronizationContext (awaits on it continue on the main Looper).
        /// </summary>
        public static void PrepareMainLooper()
        {
            sMainLooper.Thread = Thread.CurrentThread;
            sMyLooper = sMainLooper;
            SynchronizationContext.SetSynchronizationContext(new Android.App.SyncContext());
        }

        /// <summary>
        /// Runs the calling thread's queue, each callback when it is due, until Quit.
        /// </summary>
        public static void Loop()
        {
            var looper = MyLooper();
            Action next;
            while ((next = looper.Next()) != null)
                next();
        }

        public void Quit()
        {
            lock (mQueue)
            {
                mQuit = true;
                Monitor.PulseAll(mQueue);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (mQueue)
            {
                long due = sClock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                int i = mQueue.Count;
                while (i > 0 && mQueue[i - 1].Key > due)
                    --i;
                mQueue.Insert(i, new KeyValuePair<long, Action>(due, action));
                Monitor.PulseAll(mQueue);
            }
        }

        Action Next()
        {
            lock (mQueue)
            {
                while (true)
                {
                    if (mQuit)
                    {
                        // A later Loop() starts again (Android allows no second loop of a quit looper).
                        mQuit = false;
                        return null;
                    }
                    long wait = mQueue.Count == 0 ? Timeout.Infinite : mQueue[0].Key - sClock.ElapsedMilliseconds;
                    if (mQueue.Count > 0 && wait <= 0)
                    {
                        var action = mQueue[0].Value;
                        mQueue.RemoveAt(0);
                        return action;
                    }
                    Monitor.Wait(mQueue, (int)Math.Min(wait, int.MaxValue));
                }
            }
        }
    }
}
