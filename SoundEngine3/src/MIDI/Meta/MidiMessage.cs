/*
 * Value-type MIDI event that carries the audio instance it targets, the pattern it came from, a
 * sample offset into the next buffer, a length, a fixed-point detune and a pan. Messages order by
 * that sample offset, so a list of them sorts by time.
 */
using System;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;

namespace SoundEngine3.MIDI.Meta
{
    
    public struct MidiMessage : IComparable<MidiMessage>
    {
        private static readonly MidiData MidiData_Note_On = new MidiData() { Status = MidiStatus.NoteOn };
        private static readonly MidiData MidiData_Note_Off = new MidiData() { Status = MidiStatus.NoteOff };

        public ParameterizedAudioInstance SendToTrack;
        public Pattern FromPattern;
        public double DeltaFrame; // Offset in samples into next audio buffer
        public double LengthFrames;



        /// <summary>
        /// Detune counts 1/64 steps. DetuneFloat divides by 64, so 32 reads as 0.5. Setting 0.26
        /// gives 16.64, and the cast to short truncates that to 16, which reads back as 0.25.
        /// </summary>
        public short Detune;


        public double DetuneFloat
        {
            get { return Detune / 64.0d; }
                set 
            {
                Detune = (short)(value * 64.0d);
            }
        }

        /// <summary>
        /// Note number plus detune, e.g. Parameter1 60 with Detune 32 gives 60.5.
        /// </summary>
        public double CalculatedPitch
        {
            get
            {
                return MidiData.Parameter1 + DetuneFloat;
            }
        }


        public MidiData MidiData;
        public sbyte Pan;


        public static readonly MidiMessage Default = new MidiMessage();
        /// <summary>
        /// MidiMessage is a struct, so assigning these templates to a local gives an independent
        /// copy that can be edited.
        /// </summary>
        public static readonly MidiMessage NoteOn = new MidiMessage() 
        { 
            MidiData = MidiData_Note_On
        };
        public static readonly MidiMessage NoteOff = new MidiMessage()
        { 
            MidiData = MidiData_Note_Off 
        };

        public override string ToString()
        {
            return "Pitch: " + CalculatedPitch + ", DeltaFrame: " + DeltaFrame + " Type: " + MidiData.Status;
        }

        /// <summary>
        /// The order rises with DeltaFrame, and equal offsets compare as 0.
        /// </summary>
        public int CompareTo(MidiMessage other)
        {
            if (DeltaFrame > other.DeltaFrame)
                return 1;
            return
                DeltaFrame == other.DeltaFrame ? 0 : -1;
        }
    }
}
