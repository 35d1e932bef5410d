namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// Each test exists in a C++ and a C# variant so the two can be compared.
    /// </summary>
    public enum BenchmarkTest
    {
        Oscilator_Cpp,
        Oscilator_Cs,
        LFO_Cpp,
        LFO_Cs,
        SideChaining_Cpp,
        SideChaining_Cs,
        Distortion_Cpp,
        Distortion_Cs,
        Reverb_Cpp,
        Reverb_Cs,
        Compressor_Cpp,
        Compressor_Cs
    }
}
