/*
 * First-in-first-out call queue in which every operation locks on the instance, so other threads
 * can queue calls while one thread drains them.
 */
using System;
using System.Collections.Generic;

namespace SharpDepend.Classes.Threading
{
    public class CallQueueThreadSafe
    {
        private Queue<Action> mQueue = new Queue<Action>();

        public void QueueCall(Action call)
        {
            lock (this)
            {
                mQueue.Enqueue(call);
            }
        }

        public void CallAll()
        {
            // The lock is held while the actions run, so a QueueCall from another thread waits
            // until the queue is empty. A QueueCall made inside an action on this thread re-enters
            // the lock, and its action runs in the same pass.
            lock (this)
            {
                while (mQueue.Count > 0)
                {
                    var method = mQueue.Dequeue();
                    method();
                }
            }
        }

        public void Clear()
        {
            // Clear runs under the lock.
            lock (this)
            {
                mQueue.Clear();
            }
        }
    }
}
