/*
 * Holds the host's transport and timing values, such as positions, tempo, sample rate, time
 * signature and flags, as plain settable properties so they can be passed wherever an ITimeInfo is
 * expected. It does no computation or checking, so callers must fill the fields consistently.
 */
using SoundEngine3.SequenceContent;

namespace PrireNex_3.Adapters
{
    internal class TimeInfoAdapter : ITimeInfo
    {
        public double BarStartPosition { get; set; }
        public double CycleEndPosition { get; set; }
        public double CycleStartPosition { get; set; }
        public double NanoSeconds { get; set; }
        public double PpqPosition { get; set; }
        public double PpqResolution { get; set; }
        public double SamplePosition { get; set; }
        public double SampleRate { get; set; }
        public int SamplesToNearestClock { get; set; }
        public int SmpteOffset { get; set; }
        public double Tempo { get; set; }
        public int TimeSignatureDenominator { get; set; }
        public int TimeSignatureNumerator { get; set; }
        public TimeInfoFlags TimeFlags { get; set; }
        public double GlobalPitch { get; set; }
    }
}
