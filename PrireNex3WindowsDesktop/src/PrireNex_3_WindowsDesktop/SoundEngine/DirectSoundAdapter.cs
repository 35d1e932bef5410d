/*
 * Plays the engine's output on a DirectSound device through the shared pull path of
 * WasapiDirectSoundShared. SetupWasapi creates the DirectSoundOut and binds a stereo
 * WaveProvider32 to it. The buffer size is only read at the device's first callback, where OnInit
 * sets up the channel buffers and starts the block processor. Stop stops the processor and clears
 * the initialized flag, so after Start the next callback repeats that setup. The latency and
 * sample-rate controls rebuild the device with the new value and restart playback.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;

using System.Reflection;

using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioIO;

using PrireNex_3_WindowsDesktop.SoundEngine.Classes;

namespace PrireNex_3_WindowsDesktop.SoundEngine {
    public class DirectSoundAdapter : WasapiDirectSoundShared {
        private DirectSoundOut mDirectSound;

        /// <summary>
        /// Rate used when the device is next built; Initialize and the sample-rate control change
        /// it.
        /// </summary>
        private int mSampleRate = 44100;

        /// <summary>
        /// Latency in milliseconds passed to DirectSoundOut. The GUI casts it to
        /// MillisecondsLatency, so it lines up with a member when it holds one of those values.
        /// </summary>
        public int Latency = 40;

        private Guid mCurrentDevice;

        private EnumParameter<MillisecondsLatency> bufferSizeProperty;
        private EnumParameter<SoundEngine3.DataTypes.SampleRates.Value> sampleRateProperty;

        private int mBufferSize;
        /// <summary>
        /// Set by Stop and cleared by Start. While it is set, OnInit neither sets up buffers nor
        /// starts the processor.
        /// </summary>
        private bool mRequestStop;

        public DirectSoundAdapter() : base("DirectSound") {
            // Each device is registered with its Guid as identifier, which SetSoundDevice reads
            // back.
            foreach (var deviceInfo in DirectSoundOut.Devices) {
                SoundEngine3.SoundDevice device = new SoundEngine3.SoundDevice(deviceInfo.Description, this, deviceInfo.Guid);
                base.AddSoundDevice(device);
            }
        }

        /// <summary>
        /// Only the rate is stored; the buffer size comes from the device in OnInit.
        /// </summary>
        public override void Initialize(int bufferSize, int sampleRate) {
            mSampleRate = sampleRate;
        }

        public override void SetSoundDevice(SoundEngine3.SoundDevice soundDevice) {
            // Any previous device is torn down and disposed before a new one is created.
            if (mDirectSound != null) {
                Destroy();
                mDirectSound.Dispose();
            }

            if (soundDevice != null) {
                mCurrentDevice = soundDevice.GetDeviceIdentifier<Guid>();
                this.SetupWasapi(Latency, mSampleRate);
            }
        }

        /// <summary>
        /// Runs from Read on the output thread at the first callback after setup or after Stop.
        /// </summary>
        protected override bool OnInit() {
            lock (SoundEngine3.SoundEngine.SoundLocker) {
                FieldInfo fieldinfo = typeof(DirectSoundOut).GetField("samplesFrameSize",
                                                                  BindingFlags.Instance |
                                                                  BindingFlags.NonPublic |
                                                                  BindingFlags.GetProperty);
                // The non-public samplesFrameSize value of DirectSoundOut is read by reflection
                // and divided by the 2 output channels to get the per-channel buffer size. Zero
                // makes OnInit return false, so Read retries on its next call.
                mBufferSize = ((int)fieldinfo.GetValue(mDirectSound)) / OutputChannels;
            }

            if (mBufferSize != 0) {
                if (!mRequestStop) {
                    SetupBuffers();
                    base.AudioBufferProcessor.Start();
                }
                // True is returned even while a stop is pending, so Read does not call OnInit
                // again until Destroy.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only starts playback; the processor is started later by OnInit, on the first callback.
        /// </summary>
        public override void Start() {
            mRequestStop = false;
            mDirectSound.Play();
        }

        public override void Stop() {
            mRequestStop = true;

            // The processor runs only after a successful OnInit, so it is stopped only in that
            // case.
            if (base.IsInitialized) {
                base.AudioBufferProcessor.Stop();
            }
            mDirectSound.Stop();
            // Clears the initialized flag so the next Read runs OnInit again after a restart.
            base.Destroy();
        }

        public override void Dispose() {
            Destroy();
            if (mDirectSound != null) {
                mDirectSound.Dispose();
            }
        }

        protected override void FeatchInputSamples(SoundEngine3.AudioProcessing.Channel inputChannel) {
            // Not needed, we have no inputs.
        }

        public void SetupWasapi(int latency, int sampleRate) {
            this.mSampleRate = sampleRate;
            // Latency in milliseconds
            mDirectSound = new DirectSoundOut(mCurrentDevice, latency);

            // Stereo provider, matching OutputChannels, which is fixed at 2.
            var wp = new WaveProvider32(this, (int)SampleRate, 2);
            mDirectSound.Init(wp);
        }

        private void SetupBuffers() {
            // InputChannels is 0, so the input side is set up with no channels.
            AudioInput.SetChannels(InputChannels, PreferredBufferSize);
            RaiseOnInputChannelChanged(OutputChannels);

            AudioOutput.SetChannels(OutputChannels, PreferredBufferSize);
            RaiseOnOutputChannelChanged(OutputChannels);

            RaiseOnBufferSizeChanged(PreferredBufferSize, PreferredBufferSize, PreferredBufferSize);

            AudioInput.SampleRate = this.SampleRate;
            AudioOutput.SampleRate = this.SampleRate;
            RaiseOnSampleRateChanged(SampleRate);

            // Gives the block processor the channel count and block size that Read's interleaving
            // expects.
            Config(OutputChannels, PreferredBufferSize);
        }

        /// <summary>
        /// Minimum, maximum and preferred sizes all follow the size read from the device, so no
        /// other size can be chosen.
        /// </summary>
        public override int MinimumBufferSize {
            get { return this.PreferredBufferSize; }
        }

        public override int MaximumBufferSize {
            get { return this.PreferredBufferSize; }
        }

        public override int PreferredBufferSize {
            get { return mBufferSize; }
        }

        public override double SampleRate {
            get { return mSampleRate; }
        }

        public override int InputChannels {
            get { return 0; }
        }

        public override int OutputChannels {
            get { return 2; }
        }

        public override bool Started {
            get { return mDirectSound.PlaybackState == PlaybackState.Playing; }
        }

        /// <summary>
        /// Each control change stops and disposes the device, then rebuilds and starts it under
        /// SoundLocker with the new value.
        /// </summary>
        public override void GetGUIControls(List<ParameterProperties> uiControls) {
            bufferSizeProperty = new EnumParameter<MillisecondsLatency>(null);
            bufferSizeProperty.EnumValue = (MillisecondsLatency)this.Latency;
            // Latencies below 30 ms are not offered.
            bufferSizeProperty.EnumMinValue = MillisecondsLatency._30;
            bufferSizeProperty.OnValueChanged += (value) => {
                this.Stop();
                this.Dispose();
                lock (SoundEngine3.SoundEngine.SoundLocker) {
                    this.Latency = (int)bufferSizeProperty.EnumValue;
                    this.SetupWasapi(this.Latency, mSampleRate);
                    this.Start();
                }
            };
            bufferSizeProperty.Label = "Latency ms";

            uiControls.Add(bufferSizeProperty);

            sampleRateProperty = new EnumParameter<SoundEngine3.DataTypes.SampleRates.Value>(null);
            sampleRateProperty.EnumValue = (SoundEngine3.DataTypes.SampleRates.Value)mSampleRate;
            sampleRateProperty.OnValueChanged += (value) => {
                this.Stop();
                this.Dispose();
                lock (SoundEngine3.SoundEngine.SoundLocker) {
                    this.mSampleRate = (int)sampleRateProperty.EnumValue;
                    this.SetupWasapi(this.Latency, mSampleRate);
                    this.Start();
                }
            };
            sampleRateProperty.Label = "Sample rate";
            uiControls.Add(sampleRateProperty);
        }
    }

}
