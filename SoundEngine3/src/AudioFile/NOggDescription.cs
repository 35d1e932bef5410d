namespace SoundEngine3.AudioFile
{
    /// <summary>Describes an Ogg Vorbis file; it is only read, so it holds no settings.</summary>
    public struct NOggDescription : IAudioDescription
    {
    }
}
