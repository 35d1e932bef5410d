// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    /// <summary>
    /// One MIDI message (status and data bytes) at a sample offset in the block.
    /// </summary>
    public class VstMidiEvent : VstEvent
    {
        public VstMidiEvent(int deltaFrames, int lengthFrames, int noteOffVelocity, byte[] midiData, short detune, byte noteOffPitch, bool reserved)
            : base(deltaFrames)
        {
            LengthFrames = lengthFrames;
            NoteOffVelocity = noteOffVelocity;
            Data = midiData;
            Detune = detune;
            NoteOffPitch = noteOffPitch;
        }

        public int LengthFrames { get; private set; }
        public int NoteOffVelocity { get; private set; }
        public byte[] Data { get; private set; }
        public short Detune { get; private set; }
        public byte NoteOffPitch { get; private set; }
    }
}
