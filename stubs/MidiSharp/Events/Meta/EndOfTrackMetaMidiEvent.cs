// Stand-in for MidiSharp's end of track meta event (MidiSharp is served by no registry).
using NAudio.Midi;

namespace MidiSharp.Events.Meta
{
    /// <summary>
    /// Ends a track (meta event 0x2F).
    /// </summary>
    public class EndOfTrackMetaMidiEvent : MidiEvent
    {
        public EndOfTrackMetaMidiEvent(long deltaTime)
            : base(deltaTime)
        {
        }

        internal override NAudio.Midi.MidiEvent ToNAudio(long absoluteTime)
        {
            return new MetaEvent(MetaEventType.EndTrack, 0, absoluteTime);
        }
    }
}
