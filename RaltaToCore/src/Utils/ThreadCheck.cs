using System;
using System.Threading;

namespace RaltaTo.Core.Utils
{
    /// <summary>
    /// Detects access from a thread other than the one that created the instance.
    /// </summary>
    class ThreadCheck
    {
        /// <summary>
        /// Records the creating thread's id; Check throws when it is called from any other thread.
        /// </summary>
        int mThreadId;

        public ThreadCheck()
        {
            mThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public void Check()
        {
            if (Thread.CurrentThread.ManagedThreadId != mThreadId)
                throw new InvalidOperationException("Another thread was trying to access this state.");
        }
    }
}
