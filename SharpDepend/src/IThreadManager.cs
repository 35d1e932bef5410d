using System;

namespace SharpDepend
{
    public interface IThreadManager
    {
        /// <summary>
        /// Starts the action on a new thread at once.
        /// </summary>
        void RunThread(string name, Action action);

        /// <summary>
        /// Creates a thread that runs the action once it is started.
        /// </summary>
        IThread CreateThread(string name, Action action);

        void Sleep(int milliseconds);
    }
}
