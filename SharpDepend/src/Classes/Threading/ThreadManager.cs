using System;
using System.Threading;

namespace SharpDepend.Classes.Threading
{
    /// <summary>
    /// The thread service on every platform that has System.Threading. Threads are background
    /// threads, so they never keep the program alive.
    /// </summary>
    public class ThreadManager : IThreadManager
    {
        public void RunThread(string name, Action action)
        {
            CreateThread(name, action).Start();
        }

        public IThread CreateThread(string name, Action action)
        {
            return new ManagedThread(new Thread(new ThreadStart(action)) { Name = name, IsBackground = true });
        }

        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        class ManagedThread : IThread
        {
            readonly Thread mThread;

            public ManagedThread(Thread thread)
            {
                mThread = thread;
            }

            public void Start()
            {
                mThread.Start();
            }

            public void Join()
            {
                mThread.Join();
            }
        }
    }
}
