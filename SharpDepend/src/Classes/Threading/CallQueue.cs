/*
 * Collects actions and runs them in queue order when CallAll is called, without locking. An action
 * queued by a running action is run in the same CallAll, because the loop rechecks the count.
 */
using System;
using System.Collections.Generic;

namespace SharpDepend.Classes.Threading
{
    public class CallQueue
    {
        private Queue<Action> mQueue = new Queue<Action>();

        public void QueueCall(Action call)
        {
            mQueue.Enqueue(call);
        }

        public void CallAll()
        {
            while (mQueue.Count > 0)
            {
                var method = mQueue.Dequeue();
                method();
            }
        }

        public void Clear()
        {
            mQueue.Clear();
        }
    }
}
