// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    [Flags]
    public enum MidiPortStatus
    {
        None = 0,
        Closed = 1,
        Open = 2,
        Started = 4,
        Stopped = 8,
        Paused = 16,
        Reset = 32,
        Pending = 256,
    }
}
