using System;

namespace SharpDepend
{
    /// <summary>
    /// A repeating timer whose Tick runs on the GUI thread.
    /// </summary>
    public interface IGuiTimer
    {
        TimeSpan Interval { get; set; }
        event Action Tick;
        void Start();
        void Stop();
    }
}
