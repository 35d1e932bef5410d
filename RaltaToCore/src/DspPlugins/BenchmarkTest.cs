namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// Each test exists in two variants so the two can be compared.
    /// </summary>
    public enum BenchmarkTest
    {
        BufferMergeNonStatic,
        BufferMergeStatic,
        HasAudioNativeStatic,
        HasAudioStatic,
        NativeClearNonStatic,
        NativeClearStatic,
        MixerChannelNonStatic,
        MixerChannelStatic,
        FreeEqualizerNonStatic,
        FreeEqualizerStatic,
        OscilatorNonStatic,
        OscilatorStatic,
        LFONonStatic,
        LFOStatic,
        SidechainNonStatic,
        SidechainStatic,
        DistortionNonStatic,
        DistortionStatic,
        ReverbNonStatic,
        ReverbStatic,
        CompressorNonStatic,
        CompressorStatic
    }
}
