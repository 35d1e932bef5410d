// Stand-in for the Android.Media enums (Mono.Android) that the audio code names.
namespace Android.Media
{
    /// <summary>
    /// Holds only the members the audio code uses; Mono.Android's enums define many more.
    /// </summary>
    public enum Stream
    {
        Music = 3
    }

    public enum ChannelOut
    {
        Mono = 4,
        Stereo = 12
    }

    public enum ChannelIn
    {
        Mono = 16
    }

    public enum Encoding
    {
        Pcm16bit = 2,
        Pcm8bit = 3
    }

    public enum AudioTrackMode
    {
        Static = 0,
        Stream = 1
    }

    public enum PlayState
    {
        Stopped = 1,
        Paused = 2,
        Playing = 3
    }

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3
    }

    public enum AudioSource
    {
        Default = 0
    }
}
