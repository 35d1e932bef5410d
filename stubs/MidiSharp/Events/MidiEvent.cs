// Stand-in for MidiSharp.Events.MidiEvent (MidiSharp is served by no registry).
namespace MidiSharp.Events
{
    /// <summary>
    /// An event of a track, DeltaTime ticks after the event before it.
    /// </summary>
    public abstract class MidiEvent
    {
        protected MidiEvent(long deltaTime)
        {
            DeltaTime = deltaTime;
        }

        public long DeltaTime { get; set; }

        /// <summary>
        /// The NAudio.Midi event that writes this one's bytes, at its tick from the track start.
        /// </summary>
        internal abstract NAudio.Midi.MidiEvent ToNAudio(long absoluteTime);
    }
}
