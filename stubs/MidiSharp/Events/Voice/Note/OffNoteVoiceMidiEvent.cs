// Stand-in for MidiSharp's note off event (MidiSharp is served by no registry).
using NAudio.Midi;

namespace MidiSharp.Events.Voice.Note
{
    /// <summary>
    /// Ends a note on a channel (0-15).
    /// </summary>
    public class OffNoteVoiceMidiEvent : MidiEvent
    {
        public OffNoteVoiceMidiEvent(long deltaTime, byte channel, byte note, byte velocity)
            : base(deltaTime)
        {
            Channel = channel;
            Note = note;
            Velocity = velocity;
        }

        public byte Channel { get; set; }
        public byte Note { get; set; }
        public byte Velocity { get; set; }

        internal override NAudio.Midi.MidiEvent ToNAudio(long absoluteTime)
        {
            // NAudio counts channels from 1.
            return new NoteEvent(absoluteTime, Channel + 1, MidiCommandCode.NoteOff, Note, Velocity);
        }
    }
}
