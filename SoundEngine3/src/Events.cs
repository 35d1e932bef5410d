using SoundEngine3.AudioProcessing;

namespace SoundEngine3
{
    /// <summary>
    /// Raised when audio available
    /// </summary>
    /// <param name="output"></param>
    public delegate void EventOnBuffer(BaseAudioBuffer output);

    /// <summary>
    /// Raised when buffer size is changed
    /// </summary>
    /// <param name="bufferSize"></param>
    public delegate void EventOnBufferChanged(int bufferSize);

    /// <summary>
    /// Raised when channels are changed
    /// </summary>
    /// <param name="channels"></param>
    public delegate void EventOnChannelsChannged(int channels);

    /// <summary>
    /// Raised when sample rate is changed
    /// </summary>
    /// <param name="sampleRate"></param>
    public delegate void EventOnSampleRateChanged(double sampleRate);

    /// <summary>
    /// Raised when video available
    /// </summary>
    /// <param name="videoBuffer"></param>
    /// <param name="nanoSecond"></param>
    public delegate void EventOnVideoBuffer(VideoBuffer videoBuffer, double nanoSecond);
}
