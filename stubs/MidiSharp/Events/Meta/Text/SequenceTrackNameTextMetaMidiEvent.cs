// Stand-in for MidiSharp's track name meta event (MidiSharp is served by no registry).
using NAudio.Midi;

namespace MidiSharp.Events.Meta.Text
{
    /// <summary>
    /// The name of the sequence or track (meta event 0x03).
    /// </summary>
    public class SequenceTrackNameTextMetaMidiEvent : MidiEvent
    {
        public SequenceTrackNameTextMetaMidiEvent(long deltaTime, string text)
            : base(deltaTime)
        {
            Text = text;
        }

        public string Text { get; set; }

        internal override NAudio.Midi.MidiEvent ToNAudio(long absoluteTime)
        {
            return new TextEvent(Text, MetaEventType.SequenceTrackName, absoluteTime);
        }
    }
}
