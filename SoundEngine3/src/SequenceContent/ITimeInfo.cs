/*
 * Transport and timing state handed to plugins: positions in samples, PPQ and bars, tempo, time
 * signature, cycle bounds and SMPTE offset. TimeInfoFlags records which of these values are valid
 * and whether the transport has changed, is playing, is cycling or is recording.
 */
using System;

namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// Each value is a single bit, so flags combine with bitwise OR and are tested with AND; bits 4
    /// and 5 are unused.
    /// </summary>
    [Flags]
    public enum TimeInfoFlags
    {
        TransportChanged = 1 << 0,
        TransportPlaying = 1 << 1,
        TransportCycleActive = 1 << 2,
        TransportRecording = 1 << 3,
        AutomationWriting = 1 << 6,
        AutomationReading = 1 << 7,
        NanoSecondsValid = 1 << 8,
        PpqPositionValid = 1 << 9,
        TempoValid = 1 << 10,
        BarStartPositionValid = 1 << 11,
        CyclePositionValid = 1 << 12,
        TimeSignatureValid = 1 << 13,
        SmpteValid = 1 << 14,
        ClockValid = 1 << 15,
    }

    public interface ITimeInfo
    {
        double BarStartPosition { get; set; }
        double CycleEndPosition { get; set; }
        double CycleStartPosition { get; set; }
        TimeInfoFlags TimeFlags { get; set; }
        double NanoSeconds { get; set; }
        double PpqPosition { get; set; }
        double PpqResolution { get; set; }
        double SamplePosition { get; set; }
        double SampleRate { get; set; }
        int SamplesToNearestClock { get; set; }
        int SmpteOffset { get; set; }
        double Tempo { get; set; }
        int TimeSignatureDenominator { get; set; }
        int TimeSignatureNumerator { get; set; }
        double GlobalPitch { get; set; }
    }
}
