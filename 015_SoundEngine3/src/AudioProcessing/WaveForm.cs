namespace SoundEngine3.AudioProcessing
{
    /// <summary>
    /// Oscillator shapes; Sinus is the default.
    /// </summary>
    public enum WaveForm
    {
        Sinus,
        Saw,
        Square,
        Triangle,
        Noise,
    }
}
