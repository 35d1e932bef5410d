/*
 * Exposes every installed ASIO driver as a SoundDevice and bridges NAudio's AsioOut callback to
 * the SoundEngine3 input and output channels. SetSoundDevice closes any open AsioOut and opens the
 * chosen one for combined recording and playback at 44100 Hz; Start and Stop then run it. On each
 * AudioAvailable callback, driver_BufferUpdate first compares channel counts, buffer size and
 * sample rate with the m_last_* fields, rebuilding channels and raising change events when they
 * differ. It then converts the input buffers to double samples, raises the buffer update so the
 * engine can fill AudioOutput, and writes those samples back to the driver.
 */
using NAudio.Wave;
using NAudio.Wave.Asio;
using SoundEngine3;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins.Meta;
using System;
using System.Collections.Generic;
using System.Threading;

namespace OblaTo.SoundEngine
{
    /// <summary>
    /// An audio driver that allows the audio stream to be routed to/from ASIO drivers.
    /// This class inherits from the SoundEngine3.BaseAudioDriver class.
    /// 
    /// This class uses the NAudio library.
    /// </summary>
    public class AsioNAudio : BaseAudioDriver
    {
        #region Properties
        /// <summary>
        /// All three buffer-size properties report the SamplesPerBuffer of the most recent
        /// callback, so they read 0 until the first callback after a device is opened.
        /// </summary>
        public override int MinimumBufferSize
        {
            get { return m_last_min_buffer_size; }
        }

        public override int MaximumBufferSize
        {
            get { return m_last_max_buffer_size; }
        }

        public override int PreferredBufferSize
        {
            get { return m_last_buffer_size; }
        }

        /// <summary>
        /// Starts at 44100 and changes only through SetNewSampleRate.
        /// </summary>
        public override double SampleRate
        {
            get { return m_last_sampleRate; }
        }

        /// <summary>
        /// Reads the live driver, so SetSoundDevice must have opened a device first.
        /// </summary>
        public override int InputChannels
        {
            get { return m_currentDriver.NumberOfInputChannels; }
        }

        public override int OutputChannels
        {
            get { return m_currentDriver.NumberOfOutputChannels; }
        }

        /// <summary>
        /// Like the channel counts, this needs an open driver.
        /// </summary>
        public override bool Started
        {
            get { return m_currentDriver.PlaybackState == PlaybackState.Playing; }
        }
        #endregion

        #region Private Fields
        private AsioOut m_currentDriver;
        /// <summary>
        /// Playback source handed to InitRecordAndPlayback; driver_BufferUpdate treats null as
        /// having no device and skips writing output.
        /// </summary>
        private BufferedWaveProvider mCurrentBufferedProvider;
        private double m_last_sampleRate = 44100;
        private int m_last_buffer_size;
        private int m_last_min_buffer_size;
        private int m_last_max_buffer_size;
        /// <summary>
        /// Last channel counts seen in a callback; resetting them to 0 forces the next callback to
        /// rebuild the channel lists.
        /// </summary>
        private int m_last_input_channels;
        private int m_last_output_channels;
        private object mUIControl;
        #endregion

        #region Public Methods
        /// <summary>
        /// Registers one SoundDevice per ASIO driver name, using the name both as the label and as
        /// the identifier that SetSoundDevice reads back.
        /// </summary>
        public AsioNAudio() : base("Asio (NAudio)")
        {
            foreach( string driver in AsioOut.GetDriverNames() )
            {
                SoundDevice device = new SoundDevice( driver, this, driver );
                AddSoundDevice(device);
            }            
        }

        public override void SetSoundDevice(SoundDevice soundDevice)
        {
            // Tears down the current driver before opening another; zeroing the cached channel
            // counts makes the new driver's first callback rebuild inputs and outputs.
            if (m_currentDriver != null)
            {                
                mCurrentBufferedProvider.ClearBuffer();
                mCurrentBufferedProvider.DiscardOnBufferOverflow = true;
                mCurrentBufferedProvider = null;
                m_last_input_channels = 0;
                m_last_output_channels = 0;

                m_currentDriver.Dispose();
                m_currentDriver.AudioAvailable -= driver_BufferUpdate;
                m_currentDriver = null;
                GC.Collect();
            }

            // A null device only closes the current driver and leaves none open.
            if (soundDevice != null)
            {
                try
                {
                    string deviceIdentifier = soundDevice.GetDeviceIdentifier<string>();
                    m_currentDriver = new AsioOut(deviceIdentifier);

                    // The provider's channel count is taken from the driver so that it matches the
                    // driver's output channels.
                    WaveFormat waveFormat = new WaveFormat(44100, 16, m_currentDriver.DriverOutputChannelCount);
                    mCurrentBufferedProvider = new BufferedWaveProvider(waveFormat);
                    // Opens every driver input channel for recording alongside playback, at a
                    // fixed 44100 Hz.
                    m_currentDriver.InitRecordAndPlayback(mCurrentBufferedProvider, m_currentDriver.DriverInputChannelCount, 44100);
                    m_currentDriver.AudioAvailable += driver_BufferUpdate;

                    SetNewSampleRate(44100);
                }
                catch (Exception)
                {
                    throw new AudioDriverException("AsioDriver could not be initialized.");
                }
            }
        }

        /// <summary>
        /// Does nothing with its arguments: the buffer size comes from each callback and the rate
        /// is fixed at 44100.
        /// </summary>
        public override void Initialize(int bufferSize, int sampleRate)
        {

        }

        void SoundEngineAdapter_OnSampleRateChanged(double sampleRate)
        {
            AudioInput.SampleRate = sampleRate;
            AudioOutput.SampleRate = sampleRate;
            RaiseOnSampleRateChanged(sampleRate);
        }

        /// <summary>
        /// Resizes every input and output channel to the preferred size before listeners are told
        /// of the change.
        /// </summary>
        void SoundEngineAdapter_OnBufferSizeChanged(int min, int max, int preferred)
        {
            foreach (Channel channel in AudioInput.Channels)
            {
                channel.SetBufferSize(preferred);
            }

            foreach (Channel channel in AudioOutput.Channels)
            {
                channel.SetBufferSize(preferred);
            }

            RaiseOnBufferSizeChanged(min, max, preferred);
        }

        /// <summary>
        /// Runs once per ASIO buffer. It keeps the channel setup in step with the driver, converts
        /// input, lets the engine process, then writes output.
        /// </summary>
        private unsafe void driver_BufferUpdate(object sender, AsioAudioAvailableEventArgs e)
        {
            AsioOut driver = (AsioOut)sender;
            if (mCurrentBufferedProvider == null)
            {
                e.WrittenToOutputBuffers = false;
                return;
            }

            // Fires on the first callback after SetSoundDevice, because the count was reset to 0,
            // and again whenever the driver's count changes.
            if (driver.NumberOfInputChannels != m_last_input_channels)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                m_last_input_channels = driver.NumberOfInputChannels;

                AudioInput.SetChannels(m_last_input_channels, e.SamplesPerBuffer);
                ClearInputs();

                // Each input channel is named from the driver and wrapped in an AudioInput, which
                // is registered after ClearInputs removed the previous set.
                for (int i = driver.NumberOfInputChannels - 1; i >= 0; i--)
                {
                    string channelName = m_currentDriver.AsioInputChannelName(i);
                    AudioInput.Channels[i].Name = channelName;
                    AudioInput audioInput = new AudioInput(this, AudioInput.Channels[i], channelName);

                    AddInput(audioInput);
                }

                RaiseOnInputChannelChanged(m_last_input_channels);
            }

            if (driver.NumberOfOutputChannels != m_last_output_channels)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                m_last_output_channels = driver.NumberOfOutputChannels;

                AudioOutput.SetChannels(m_last_output_channels, e.SamplesPerBuffer);

                for (int i = AudioOutput.Channels.Length - 1; i >= 0; i--)
                {
                    AudioOutput.Channels[i].Name = driver.AsioOutputChannelName(i);
                }

                RaiseOnOutputChannelChanged(m_last_output_channels);
            }

            // ASIO reports a single buffer size, so min, max and preferred are set equal; a
            // 256-sample callback sets all three to 256 and resizes every channel.
            if (e.SamplesPerBuffer != m_last_buffer_size)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                m_last_buffer_size = e.SamplesPerBuffer;
                m_last_min_buffer_size = e.SamplesPerBuffer;
                m_last_max_buffer_size = e.SamplesPerBuffer;

                SoundEngineAdapter_OnBufferSizeChanged(m_last_min_buffer_size, m_last_max_buffer_size, m_last_buffer_size);
            }

            // The rate is held at 44100; any other value is reset here.
            if (m_last_sampleRate != 44100)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                SetNewSampleRate(44100);
            }

            // Output channels are zeroed first so any channel the engine leaves unwritten plays
            // silence.
            foreach (Channel ch in AudioOutput.Channels)
                Array.Clear(ch.Samples, 0, ch.Samples.Length);

            for (int n = driver.NumberOfInputChannels - 1; n >= 0; n--)
            {
                switch (e.AsioSampleType)
                {
                    case AsioSampleType.Int32LSB:
                        fixed (double* p = AudioInput.Channels[n].Samples)
                        {
                            int* inBuffer = (int*)e.InputBuffers[n].ToPointer();
                            // PreferredBufferSize already equals this callback's SamplesPerBuffer
                            // because of the check above.
                            for (int i = PreferredBufferSize - 1; i >= 0; --i)
                            {
                                // Scales to about -1..1; an input of 1073741823 gives about 0.5.
                                double x = ((double)(inBuffer[i])) / int.MaxValue;
                                p[i] = x;
                            }
                        }
                        break;
                    // Float input is copied unchanged. Sample types other than Int32LSB and
                    // Float32LSB match no case, so the channel keeps its previous samples.
                    case AsioSampleType.Float32LSB:
                        fixed (double* p = AudioInput.Channels[n].Samples)
                        {
                            float* inBuffer = (float*)e.InputBuffers[n].ToPointer();
                            for (int i = PreferredBufferSize - 1; i >= 0; --i)
                            {
                                p[i] = inBuffer[i];
                            }
                        }
                        break;
                }
            }            

            // Must run after input conversion and before the output loop, since the engine reads
            // AudioInput and fills AudioOutput here.
            RaiseOnBufferUpdate(AudioOutput);
            for (int n = driver.NumberOfOutputChannels - 1; n >= 0; n--)
            {
                fixed (double* p = AudioOutput.Channels[n].Samples)
                {
                    switch (e.AsioSampleType)
                    {
                        case AsioSampleType.Int32LSB:
                        {
                            int* outBuffer = (int*)e.OutputBuffers[n].ToPointer();
                            for (int i = AudioOutput.Channels[n].Samples.Length - 1; i >= 0; --i)
                            {
                                // Output is written in the AsioSampleType the driver reports. The
                                // 0.5 factor keeps full scale at half range, so 1.0
                                // becomes about 1073741823.
                                int x = (int)(p[i] * int.MaxValue * 0.5);
                                outBuffer[i] = x;
                            }
                        }
                        break;
                        case AsioSampleType.Float32LSB:
                        {
                            float* outBuffer = (float*)e.OutputBuffers[n].ToPointer();
                            for (int i = AudioOutput.Channels[n].Samples.Length - 1; i >= 0; --i)
                            {
                                // Float output is halved as well, so 1.0 becomes 0.5.
                                outBuffer[i] = (float)(p[i] * 0.5);
                            }
                        }
                        break;
                    }
                }
            }

            // Tells NAudio that the output buffers were filled by this handler.
            e.WrittenToOutputBuffers = true;
        }

        /// <summary>
        /// Stores the rate and applies it to both directions; the handler it calls sets them again
        /// and raises the sample-rate event.
        /// </summary>
        private void SetNewSampleRate(int sampleRate)
        {
            m_last_sampleRate = sampleRate;

            AudioInput.SampleRate = sampleRate;
            AudioOutput.SampleRate = sampleRate;

            this.SoundEngineAdapter_OnSampleRateChanged(sampleRate);
        }

        /// <summary>
        /// Requires an open driver from SetSoundDevice.
        /// </summary>
        public override void Start()
        {
            m_currentDriver.Play();
        }

        public override void Stop()
        {
            m_currentDriver.Stop();
        }

        /// <summary>
        /// Releases the ASIO driver if one is open.
        /// </summary>
        public override void Dispose()
        {
            if (m_currentDriver != null) m_currentDriver.Dispose();
        }

        /// <summary>
        /// Adds a non-toggle button that opens the driver's own control panel when pressed;
        /// pressing it needs an open driver.
        /// </summary>
        public override void GetGUIControls(List<ParameterProperties> uiControls)
        {
            ButtonParameter button = new ButtonParameter((ParameterizedAudioInstance)null, false);
            button.Toggle = false;
            button.ButtonText = "Open ASIO settings";
            button.OnButtonValueChanged += (state) =>
            {
                if (state)
                {
                    m_currentDriver.ShowControlPanel();
                }
            };
            uiControls.Add(button);
        }
        #endregion
    }
}
