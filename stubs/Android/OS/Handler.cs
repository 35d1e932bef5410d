// Stand-in for Android.OS.Handler (Mono.Android): posts callbacks to a Looper's queue.
using System;

namespace Android.OS
{
    public class Handler
    {
        readonly Looper mLooper;

        /// <summary>
        /// Bound to the calling thread's looper (the main looper for a thread that has none).
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            mLooper = looper;
        }

        public Looper Looper
        {
            get { return mLooper; }
        }

        public bool Post(Action action)
        {
            return PostDelayed(action, 0);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            mLooper.Enqueue(action, delayMillis);
            return true;
        }
    }
}
