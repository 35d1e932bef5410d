// Stand-in for MidiSharp's tempo meta event (MidiSharp is served by no registry).
using NAudio.Midi;

namespace MidiSharp.Events.Meta
{
    /// <summary>
    /// The tempo (meta event 0x51): Value microseconds a quarter note, 500000 for 120 BPM.
    /// </summary>
    public class TempoMetaMidiEvent : MidiEvent
    {
        public TempoMetaMidiEvent(long deltaTime, int value)
            : base(deltaTime)
        {
            Value = value;
        }

        public int Value { get; set; }

        internal override NAudio.Midi.MidiEvent ToNAudio(long absoluteTime)
        {
            return new TempoEvent(Value, absoluteTime);
        }
    }
}
