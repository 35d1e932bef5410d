// Stand-in for MidiSharp.MidiTrackCollection (MidiSharp is served by no registry).
using System.Collections.ObjectModel;

namespace MidiSharp
{
    /// <summary>
    /// The tracks of a sequence, in file order.
    /// </summary>
    public class MidiTrackCollection : Collection<MidiTrack>
    {
        public MidiTrack AddNewTrack()
        {
            var track = new MidiTrack();
            Add(track);
            return track;
        }
    }
}
