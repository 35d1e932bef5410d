// Stand-in for MidiSharp's note on event (MidiSharp is served by no registry).
using NAudio.Midi;

namespace MidiSharp.Events.Voice.Note
{
    /// <summary>
    /// Starts a note on a channel (0-15).
    /// </summary>
    public class OnNoteVoiceMidiEvent : MidiEvent
    {
        public OnNoteVoiceMidiEvent(long deltaTime, byte channel, byte note, byte velocity)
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
            return new NoteEvent(absoluteTime, Channel + 1, MidiCommandCode.NoteOn, Note, Velocity);
        }
    }
}
