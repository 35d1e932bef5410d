using System;

namespace SoundEngine3.MIDI.Meta
{
    /// <summary>
    /// Pending is 256, skipping 64 and 128.
    /// </summary>
    [Flags]
    public enum MidiPortStatus
    {
        Original = 0,
        Closed = 1,
        Open = 2,
        Started = 4,
        Stopped = 8,
        Paused = 16,
        Reset = 32,
        Pending = 256, // The callback function has not been called yet.
    }
}
