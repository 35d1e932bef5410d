/*
 * Mutable ITimeInfo with an auto-property for each timing field: sample rate and position, PPQ
 * position and resolution, tempo, time signature, bar and cycle positions, SMPTE offset, clock
 * distance and flags. It holds no logic, and callers set and read every value directly.
 */
using SoundEngine3.AudioContent;
using SoundEngine3.Internal;

namespace SoundEngine3.SequenceContent
{
    public sealed class DefaultTimeInfo : ITimeInfo
    {
        public double BarStartPosition { get; set; }
        public double CycleEndPosition { get; set; }
        public double CycleStartPosition { get; set; }
        public double GlobalPitch { get; set; }
        public double NanoSeconds { get; set; }
        public double PpqPosition { get; set; }
        public double PpqResolution { get; set; }
        public double SamplePosition { get; set; }
        public double SampleRate { get; set; }
        public int SamplesToNearestClock { get; set; }
        public int SmpteOffset { get; set; }
        public double Tempo { get; set; }
        public TimeInfoFlags TimeFlags { get; set; }
        public int TimeSignatureDenominator { get; set; }
        public int TimeSignatureNumerator { get; set; }
    }
}
