namespace SoundEngine3.AudioProcessing
{
    /// <summary>
    /// Oscillator shapes; Sin is the default.
    /// </summary>
    public enum WaveForm
    {
        Sin,
        Saw,
        Sqr,
        Tri,
        Noise,
    }
}
