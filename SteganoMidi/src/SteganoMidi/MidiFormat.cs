/*
 * Plain data holders for MIDI content: a readable song made of tempo, division and named pattern
 * tracks with timed notes, plus a raw message with delta-time bytes, a type byte and data bytes.
 */
using System.Collections.Generic;

namespace SteganoMidi
{
    class HumanReadableMidi
    {
        public int Tempo;
        public int Division;
        public List<PatternDataMap> Tracks = new List<PatternDataMap>();
    }

    class PatternDataMap
    {
        public string Name;
        public int Start;
        public List<MidiDataMap> Notes = new List<MidiDataMap>();
    }

    class MidiDataMap
    {
        public int Start;
        public int Length;
        public byte Velocity;
        public byte NoteKey;
        public int WichPatternIndex;

        public override string ToString()
        {
            return "Start = " + Start + ", Length = " + Length;
        }
    }

    public struct MidiMessage
    {
        /// <summary>
        /// Copies the template's time and type and takes the new data; the Time array is shared
        /// with the template, not copied.
        /// </summary>
        public MidiMessage(MidiMessage template, byte[] messageData)
        {
            Time = template.Time;
            this.MessageType = template.MessageType;
            this.MessageData = messageData;
        }
        /// <summary>
        /// Also called the Deltatime
        /// </summary>
        public byte[] Time;
        public byte MessageType;
        public byte[] MessageData;
    }
}
