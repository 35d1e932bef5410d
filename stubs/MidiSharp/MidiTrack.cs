// Stand-in for MidiSharp.MidiTrack (MidiSharp is served by no registry).
using System.Collections.Generic;

namespace MidiSharp
{
    /// <summary>
    /// A track's events in play order, each timed from the one before.
    /// </summary>
    public class MidiTrack
    {
        public MidiTrack()
        {
            Events = new List<Events.MidiEvent>();
        }

        public List<Events.MidiEvent> Events { get; private set; }
    }
}
