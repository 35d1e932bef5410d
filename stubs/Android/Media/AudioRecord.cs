// Stand-in for Android.Media.AudioRecord (Mono.Android): no microphone is attached, so no buffer
// size is found for any setting and a recorder never initialises.
namespace Android.Media
{
    public class AudioRecord : Java.Lang.Object
    {
        /// <summary>
        /// Android's ERROR: the hardware could not be queried.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return -1;
        }

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            AudioSource = audioSource;
            SampleRate = sampleRateInHz;
            ChannelConfiguration = channelConfig;
            AudioFormat = audioFormat;
            State = State.Uninitialized;
            RecordingState = RecordState.Stopped;
        }

        public AudioSource AudioSource { get; private set; }
        public int SampleRate { get; private set; }
        public ChannelIn ChannelConfiguration { get; private set; }
        public Encoding AudioFormat { get; private set; }
        public State State { get; private set; }
        public RecordState RecordingState { get; private set; }

        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            return -3;
        }

        public void StartRecording()
        {
        }

        public void Stop()
        {
        }
    }
}
