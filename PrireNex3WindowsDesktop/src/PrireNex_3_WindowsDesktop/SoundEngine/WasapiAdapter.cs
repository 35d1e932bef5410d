/*
 * Plays engine output through a shared-mode WASAPI render endpoint and records from the active
 * capture endpoints, using the pull path of WasapiDirectSoundShared. The constructor registers the
 * render endpoints as sound devices. For each capture endpoint it creates one input channel, one
 * capture object and one RecordHelper. Capture callbacks decode samples into the channel's
 * RecordHelper, and each rendered block drains those helpers into the input channels through
 * FeatchInputSamples. SetupWasapi builds the WasapiOut and falls back to the last working rate if
 * Init throws. It then reads the client's buffer size and channel count and resizes every engine
 * buffer to them.
 */
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.Wave;

using static SharpDepend.Manager;
using SharpDepend;
using System;

using System.Reflection;

using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioContent;

using PrireNex_3_WindowsDesktop.SoundEngine.Classes;
using SoundEngine3;

namespace PrireNex_3_WindowsDesktop.SoundEngine {
    public class WasapiAdapter : WasapiDirectSoundShared {
        private SoundDevice mCurrentSoundDevice;
        /// <summary>
        /// Maps each capture object to the index of its input channel; the capture callback uses it
        /// to find where its samples go.
        /// </summary>
        private Dictionary<WasapiCapture, int> mCurrentAudioCapturings = new Dictionary<WasapiCapture, int>();

        /// <summary>
        /// Maps each engine input to its capture object so recording can be started and stopped per
        /// input.
        /// </summary>
        private Dictionary<SoundEngine3.AudioProcessing.AudioInput, WasapiCapture> mCurrentAudioCapturings2 = new Dictionary<SoundEngine3.AudioProcessing.AudioInput, WasapiCapture>();

        private WasapiOut mDirectSound;
        private MMDevice mDevice;
        private AudioClient mClient;

        private double mSampleRate = 44100;

        private int mBufferSize;
        private int mOutputChannels;

        /// <summary>
        /// Capture objects that are currently recording.
        /// </summary>
        private List<WasapiCapture> mCapturings = new List<WasapiCapture>();

        /// <summary>
        /// One capture queue per input channel, so inputs recording together do not mix.
        /// </summary>
        private Dictionary<SoundEngine3.AudioProcessing.Channel, RecordHelper> mRecordHelpers = new Dictionary<SoundEngine3.AudioProcessing.Channel, RecordHelper>();

        private EnumParameter<MillisecondsLatency> bufferSizeProperty;
        private EnumParameter<SoundEngine3.DataTypes.SampleRates.Value> sampleRateProperty;

        /// <summary>
        /// Latency in ms from the last SetupWasapi; the latency control starts from it.
        /// </summary>
        private int Latency;
        /// <summary>
        /// Rate of the last successful Init, used as the fallback when Init throws.
        /// </summary>
        private int mLastSampleRate;
        /// <summary>
        /// Rate last passed to SetupWasapi, before any fallback; both controls rebuild with it.
        /// </summary>
        private int mSR;

        public WasapiAdapter() : base("Wasapi (NAudio)") {
            var enumerator = new MMDeviceEnumerator();
            // Render endpoints are registered with the MMDevice itself as identifier, which
            // SetupWasapi reads back.
            foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)) {
                SoundEngine3.SoundDevice soundDevice = new SoundEngine3.SoundDevice(device.FriendlyName, this, device);
                AddSoundDevice(soundDevice);
            }

            MMDeviceCollection inputs = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

            // One input channel per active capture endpoint, named after it. 1024 is only the
            // starting size; SetupWasapi resizes the channels to the output buffer size.
            AudioInput.SetChannels(inputs.Count, 1024);

            for (int i = 0; i < inputs.Count; i++) {
                string s = inputs[i].FriendlyName;
                AudioInput.Channels[i].Name = s;
                SoundEngine3.AudioProcessing.AudioInput ai = new SoundEngine3.AudioProcessing.AudioInput(this, AudioInput.Channels[i], s);
                AddInput(ai);
                mRecordHelpers.Add(AudioInput.Channels[i], new RecordHelper());

                var wc = new WasapiCapture();
                // Requests 48000 Hz, 16-bit mono. The callback decodes BitsPerSample / 8 bytes per
                // sample from this format.
                wc.WaveFormat = new WaveFormat(48000, 16, 1);

                wc.DataAvailable += AudioCapture_DataAvailable;

                mCurrentAudioCapturings.Add(wc, i);
                mCurrentAudioCapturings2.Add(ai, wc);
            }
        }

        /// <summary>
        /// Runs on the capture callback. Under a lock on the channel's RecordHelper, it converts
        /// each recorded sample to a double and queues it.
        /// </summary>
        private void AudioCapture_DataAvailable(object sender, WaveInEventArgs e) {
            var waveInput = (WasapiCapture)sender;
            int index = mCurrentAudioCapturings[waveInput];
            SoundEngine3.AudioProcessing.Channel channelInput = AudioInput.Channels[index];
            RecordHelper recordHelper = mRecordHelpers[channelInput];

            lock (recordHelper) {
                // Input is queued only while output is playing; otherwise the queue is emptied so
                // old samples do not pile up.
                if (mDirectSound != null && mDirectSound.PlaybackState == PlaybackState.Playing) {
                    int bps = waveInput.WaveFormat.BitsPerSample / 8; // byte per sample
                    for (int i = 0; i < e.BytesRecorded; ) {
                        short readValue = 0;
                        // Builds a little-endian sample byte by byte: bytes 0x34 then 0x12 give
                        // 0x1234, which is 4660, and 4660 / 32767 is about 0.142.
                        for (int j = 0; j < bps; j++) {
                            short tempval = (short)((e.Buffer[i + j] & 0xFF) << (8 * j));
                            readValue |= tempval;
                        }

                        double temp = (double)readValue / short.MaxValue;
                        recordHelper.FillInputLockfree(temp);

                        // Steps by BlockAlign, so with more than one channel only the first
                        // channel of each frame is read.
                        i += waveInput.WaveFormat.BlockAlign;
                    }
                } else {
                    recordHelper.ClearInput();
                }
            }
        }

        /// <summary>
        /// Called by the base class's block callback for each input channel; drains that channel's
        /// queue into its sample buffer.
        /// </summary>
        protected override void FeatchInputSamples(SoundEngine3.AudioProcessing.Channel inputChannel) {
            mRecordHelpers[inputChannel].FillOutput(inputChannel.Samples);
        }

        /// <summary>
        /// The channel's queue is set up with the capture rate before capture starts, so it is
        /// ready for the first callback.
        /// </summary>
        protected override void OnStartRecording(SoundEngine3.AudioProcessing.AudioInput audioInput) {
            var waveInput = mCurrentAudioCapturings2[audioInput];
            mRecordHelpers[AudioInput.Channels[mCurrentAudioCapturings[waveInput]]].SetupRecording(waveInput.WaveFormat.SampleRate);
            waveInput.StartRecording();
            mCapturings.Add(waveInput);
        }

        protected override void OnStopRecording(SoundEngine3.AudioProcessing.AudioInput audioInput) {
            var waveInput = mCurrentAudioCapturings2[audioInput];
            // Queued samples are dropped before capture stops.
            mRecordHelpers[AudioInput.Channels[mCurrentAudioCapturings[waveInput]]].ClearInput();
            waveInput.StopRecording();
            mCapturings.Remove(waveInput);
        }

        /// <summary>
        /// All three sizes are the WASAPI client buffer size read in SetupWasapi.
        /// </summary>
        public override int MinimumBufferSize {
            get { return this.mBufferSize; }
        }

        public override int MaximumBufferSize {
            get { return this.mBufferSize; }
        }

        public override int PreferredBufferSize {
            get { return this.mBufferSize; }
        }

        public override double SampleRate {
            get { return mSampleRate; }
        }

        /// <summary>
        /// One input per capture endpoint found at construction.
        /// </summary>
        public override int InputChannels {
            get { return AudioInputs.Count; }
        }

        public override int OutputChannels {
            get { return mOutputChannels; }
        }

        public override bool Started {
            get { return mDirectSound.PlaybackState == PlaybackState.Playing; }
        }

        public override void Initialize(int bufferSize, int sampleRate) {
            this.mSampleRate = sampleRate;
        }

        public override void SetSoundDevice(SoundEngine3.SoundDevice soundDevice) {
            if (mDirectSound != null) {
                Destroy();
            }

            if (soundDevice != null) {
                mCurrentSoundDevice = soundDevice;
                // A device change always rebuilds at 10 ms latency and the current rate.
                int latency = 10;
                this.SetupWasapi(latency, (int)SampleRate);
            }
        }

        /// <summary>
        /// Called from Destroy. Disposing WasapiOut and nulling the field makes later Dispose and
        /// SetSoundDevice calls skip the output.
        /// </summary>
        protected override void OnDestroy() {
            if (mDirectSound != null) {
                mDirectSound.Dispose();
                mDirectSound = null;
                mDevice = null;
                mClient = null;
            }
        }

        private void SetupWasapi(int ms, int sampleRate) {
            this.Latency = ms;
            this.mSR = sampleRate;
            this.mDevice = mCurrentSoundDevice.GetDeviceIdentifier<MMDevice>();
            mDirectSound = new WasapiOut(mDevice, AudioClientShareMode.Shared, false, ms);

            // Init is retried until it succeeds; each failure shows the error and switches to the
            // last rate that worked.
            bool fail = true;

            while (fail) {
                try {
                    var wp = new WaveProvider32(this, sampleRate, 2);
                    mDirectSound.Init(wp);
                    fail = false;
                } catch (Exception e) {
                    DialogManager.Show(e.Message, "Wasapi error", DialogIcon.Error);
                    sampleRate = mLastSampleRate;
                }
            }

            // Records the rate that actually worked, after any fallback.
            mLastSampleRate = sampleRate;

            // WasapiOut keeps its AudioClient non-public, so it is read by reflection to get the
            // buffer size and mix format.
            FieldInfo fieldInfo = typeof(WasapiOut).GetField("audioClient",
                                                              BindingFlags.Instance |
                                                              BindingFlags.NonPublic |
                                                              BindingFlags.GetProperty);
            mClient = (AudioClient)fieldInfo.GetValue(mDirectSound);
            this.mSampleRate = sampleRate;
            this.mBufferSize = mClient.BufferSize;
            // The output channel count comes from the device's shared-mode mix format.
            this.mOutputChannels = mClient.MixFormat.Channels;
            // Each input queue is set up with the output sample rate.
            foreach (RecordHelper recordHelper in mRecordHelpers.Values) {
                recordHelper.SetupOutput((int)mSampleRate);
            }

            // Input channels are resized to the output buffer size, so each block holds the same
            // number of input and output samples.
            foreach (SoundEngine3.AudioProcessing.Channel channel in AudioInput.Channels) {
                channel.SetBufferSize(PreferredBufferSize);
            }
            RaiseOnInputChannelChanged(InputChannels);

            AudioOutput.SetChannels(OutputChannels, PreferredBufferSize);
            RaiseOnOutputChannelChanged(OutputChannels);

            RaiseOnBufferSizeChanged(PreferredBufferSize, PreferredBufferSize, PreferredBufferSize);

            AudioInput.SampleRate = sampleRate;
            AudioOutput.SampleRate = sampleRate;
            RaiseOnSampleRateChanged(sampleRate);
            // The block processor is configured last, after every buffer has its final size.
            Config(OutputChannels, PreferredBufferSize);
        }

        /// <summary>
        /// The processor is started before Play, unlike the DirectSound adapter, which starts it in
        /// OnInit.
        /// </summary>
        public override void Start() {
            AudioBufferProcessor.Start();
            mDirectSound.Play();
        }

        public override void Stop() {
            AudioBufferProcessor.Stop();
            mDirectSound.Stop();
        }

        public override void Dispose() {
            Destroy();
            if (mDirectSound != null) {
                mDirectSound.Dispose();
            }
        }

        public override void GetGUIControls(List<ParameterProperties> uiControls) {
            bufferSizeProperty = new EnumParameter<MillisecondsLatency>(null);
            bufferSizeProperty.EnumValue = (MillisecondsLatency)this.Latency;
            bufferSizeProperty.EnumMinValue = MillisecondsLatency._20;
            // On a latency change the output is stopped and disposed, then rebuilt under
            // SoundLocker with the last requested rate. Start is called outside the lock.
            bufferSizeProperty.OnValueChanged += (value) => {
                Stop();
                Dispose();
                lock (SoundEngine3.SoundEngine.SoundLocker) {
                    this.Latency = (int)bufferSizeProperty.EnumValue;
                    this.SetupWasapi(Latency, mSR);
                }
                Start();
            };
            bufferSizeProperty.Label = "Latency ms";

            uiControls.Add(bufferSizeProperty);

            sampleRateProperty = new EnumParameter<SoundEngine3.DataTypes.SampleRates.Value>(null);
            sampleRateProperty.EnumValue = (SoundEngine3.DataTypes.SampleRates.Value)mSR;
            // The sample-rate change calls Destroy rather than Dispose; both reach OnDestroy,
            // which disposes the output.
            sampleRateProperty.OnValueChanged += (value) => {
                this.Stop();
                this.Destroy();
                lock (SoundEngine3.SoundEngine.SoundLocker) {
                    this.mSR = (int)sampleRateProperty.EnumValue;
                    this.SetupWasapi(this.Latency, mSR);
                }
                this.Start();
            };
            sampleRateProperty.Label = "Sample rate";
            uiControls.Add(sampleRateProperty);
        }
    }

}
