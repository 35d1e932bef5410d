// Stand-in for Java.Lang.Thread (Mono.Android): a background thread running the given action.
using System;

namespace Java.Lang
{
    public class Thread : Object
    {
        readonly System.Threading.Thread mThread;

        public Thread(Action runnable, string threadName)
        {
            mThread = new System.Threading.Thread(() => runnable()) { Name = threadName, IsBackground = true };
        }

        /// <summary>
        /// Java priority, 1 (lowest) to 10 (highest).
        /// </summary>
        public int Priority { get; set; }

        public void Start()
        {
            mThread.Priority = Priority >= 8 ? System.Threading.ThreadPriority.Highest : System.Threading.ThreadPriority.Normal;
            mThread.Start();
        }

        public void Join()
        {
            mThread.Join();
        }
    }
}
