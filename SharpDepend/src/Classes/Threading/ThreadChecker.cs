/*
 * Records the constructing thread's managed ID; Check throws InvalidOperationException whenever it
 * is called on a different thread.
 */
using System;
using System.Threading;

namespace SharpDepend.Classes.Threading
{
    public class ThreadChecker
    {
        private int mThreadId;

        public ThreadChecker()
        {
            this.mThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public void Check()
        {
            if (Thread.CurrentThread.ManagedThreadId != this.mThreadId) throw new InvalidOperationException("Another thread was trying to access this state.");
        }
    }
}
