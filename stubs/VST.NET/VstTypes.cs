// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    public enum VstProcessPrecision
    {
        Process32,
        Process64
    }

    [Flags]
    public enum VstPluginFlags
    {
        None = 0,
        CanDoubleReplacing = 4096
    }

    /// <summary>
    /// The properties of a parameter; the flag names are those the sound engine's parameters use.
    /// </summary>
    public enum VstParameterPropertiesFlags
    {
        ParameterIsSwitch,
        ParameterUsesIntegerMinMax,
        ParameterUsesFloatStep,
        ParameterUsesIntStep,
        ParameterSupportsDisplayIndex,
        ParameterSupportsDisplayCategory,
        ParameterCanRamp
    }

    public class VstParameterProperties
    {
        public short Category { get; set; }
        public string CategoryLabel { get; set; }
        public short DisplayIndex { get; set; }
        public VstParameterPropertiesFlags Flags { get; set; }
        public string Label { get; set; }
        public float LargeStepFloat { get; set; }
        public int LargeStepInteger { get; set; }
        public int MaxInteger { get; set; }
        public int MinInteger { get; set; }
        public short ParameterCountInCategory { get; set; }
        public string ShortLabel { get; set; }
        public float SmallStepFloat { get; set; }
        public float StepFloat { get; set; }
        public int StepInteger { get; set; }
    }

    public class VstPluginInfo
    {
        public int ProgramCount { get; set; }
        public int ParameterCount { get; set; }
        public VstPluginFlags Flags { get; set; }
    }

    public abstract class VstEvent
    {
        protected VstEvent(int deltaFrames)
        {
            DeltaFrames = deltaFrames;
        }

        public int DeltaFrames { get; private set; }
    }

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
