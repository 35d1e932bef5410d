// Stand-in for a sound card: a driver with one device and no hardware behind it. It takes the
// buffer size and sample rate it is set to and reports them to the engine, and it starts and
// stops, but it neither plays nor asks the engine for audio.
using SoundEngine3;
using SoundEngine3.AudioIO;

namespace RaltaTo.Core.BuiltInSoundDevices
{
    /// <summary>
    /// The sound device that is there on every platform, so the engine always has one to select.
    /// </summary>
    public class SoftwareSoundDevice : BaseAudioDriver
    {
        const int OUTPUT_CHANNELS = 2;
        int mBufferSize = 2048;
        double mSampleRate = 44100;
        bool mStarted;

        public SoftwareSoundDevice()
            : base("Software")
        {
            AddSoundDevice(new SoundDevice("Software output", this, null));
        }

        public override int MinimumBufferSize
        {
            get { return mBufferSize; }
        }

        public override int MaximumBufferSize
        {
            get { return mBufferSize; }
        }

        public override int PreferredBufferSize
        {
            get { return mBufferSize; }
        }

        public override double SampleRate
        {
            get { return mSampleRate; }
        }

        public override int InputChannels
        {
            get { return 0; }
        }

        public override int OutputChannels
        {
            get { return OUTPUT_CHANNELS; }
        }

        public override bool Started
        {
            get { return mStarted; }
        }

        public override void Initialize(int bufferSize, int sampleRate)
        {
            mBufferSize = bufferSize;
            mSampleRate = sampleRate;
            RaiseOnBufferSizeChanged(bufferSize, bufferSize, bufferSize);
            RaiseOnSampleRateChanged(sampleRate);
            RaiseOnOutputChannelChanged(OUTPUT_CHANNELS);
        }

        public override void SetSoundDevice(SoundDevice soundDevice)
        {
        }

        public override void Start()
        {
            mStarted = true;
        }

        public override void Stop()
        {
            mStarted = false;
        }

        public override void Dispose()
        {
            Stop();
        }
    }
}
