namespace SoundEngine3.AudioFile
{
    /// <summary>
    /// Marks the settings an audio file is created with (channels, rate, depth...).
    /// </summary>
    public interface IAudioDescription
    {
    }
}
