/*
 * Adapts ASIO drivers to the sound engine's BaseAudioDriver model. The constructor offers each
 * installed ASIO driver as a sound device, and SetSoundDevice releases any current driver, then
 * opens the chosen one and subscribes driver_BufferUpdate. Each driver callback first compares
 * channel counts, buffer size and sample rate with the cached m_last_* values and rebuilds
 * channels or raises change events where they differ. It then copies driver input into AudioInput,
 * lets listeners fill a cleared AudioOutput, and writes that back to the driver as floats. Start
 * and Stop coordinate with the callback through the volatile bufferUpdating and requiredClose
 * flags, and a device must be set before Start.
 */
using System;
using System.Collections.Generic;
using SoundEngine3;
using BlueWave.Interop.Asio;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;
using System.Threading;
using SoundEngine3.DspPlugins.Meta;

namespace OblaTo.SoundEngine
{
    public class AsioNetSoundEngineAdapter : BaseAudioDriver
    {
        
        /// <summary>
        /// Null until SetSoundDevice opens a driver; SampleRate, InputChannels and OutputChannels
        /// read through it, so they need a selected device.
        /// </summary>
        private AsioDriver m_currentDriver;

        #region Members  for reconfigure check of driver
        /// <summary>
        /// Values seen on the last callback. Zero means not seen yet, so zeroing the channel and
        /// buffer fields makes the next callback rebuild channels and resize buffers.
        /// </summary>
        private int m_last_buffer_size;
        private int m_last_min_buffer_size;
        private int m_last_max_buffer_size;
        private int m_last_input_channels;
        private int m_last_output_channels;
        private double m_last_sampleRate;
        #endregion

        private bool mStarted;

        /// <summary>
        /// The buffer size properties return cached values, so they read 0 until the first callback
        /// after a device is selected.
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

        public override double SampleRate
        {
            get { return m_currentDriver.SampleRate; }
        }

        public override int InputChannels
        {
            get { return m_currentDriver.NumberInputChannels; }
        }

        public override int OutputChannels
        {
            get { return m_currentDriver.NumberOutputChannels; }
        }

        public override Boolean Started
        {
            get
            {
                return mStarted;
            }
        }

        public AsioNetSoundEngineAdapter()
            : base("Asio")
        {
            InstalledDriver[] dr = null;
            try
            {
                // If listing installed drivers throws, the adapter falls back to an empty array
                // and offers no devices instead of failing construction.
                dr = AsioDriver.InstalledDrivers;
            }
            catch (Exception)
            {
                dr = new InstalledDriver[0];
            }
            foreach (InstalledDriver driver in dr)
            {
                // The InstalledDriver is kept as the device identifier that SetSoundDevice later
                // reads back with GetDeviceIdentifier.
                SoundDevice device = new SoundDevice(driver.Name, this, driver);
                this.AddSoundDevice(device);
            }
        }

        public override void SetSoundDevice(SoundDevice soundDevice)
        {
            if (m_currentDriver != null)
            {
                // Zeroing the cache forces the first callback of the next driver to rebuild
                // channels and buffers.
                m_last_buffer_size = 0;
                m_last_min_buffer_size = 0;
                m_last_max_buffer_size = 0;
                m_last_input_channels = 0;
                m_last_output_channels = 0;
                // Tear-down runs in order: stop the driver, detach the callback, dispose its
                // buffers, then release it, with a pause after each step.
                m_currentDriver.Stop();
                m_currentDriver.BufferUpdate -= new EventHandler(driver_BufferUpdate);
                Thread.Sleep(100);
                m_currentDriver.DisposeBuffers();
                Thread.Sleep(100);
                m_currentDriver.Release();
                Thread.Sleep(100);
                m_currentDriver = null;
                Thread.Sleep(100);

                GC.Collect();
            }

            // A null device leaves the adapter with no driver after the old one is released.
            if (soundDevice != null)
            {
                try
                {
                    m_currentDriver = AsioDriver.SelectDriver(soundDevice.GetDeviceIdentifier<InstalledDriver>());
                    // Buffers are created and the callback attached here, before Start. Any
                    // failure in select, create or attach is rethrown as AudioDriverException
                    // without the original exception.
                    m_currentDriver.CreateBuffers(false);
                    m_currentDriver.BufferUpdate += new EventHandler(driver_BufferUpdate);
                }
                catch (Exception)
                {
                    throw new AudioDriverException("AsioDriver could not be initialized.");
                }
            }
        }

        public override void Initialize(int bufferSize, int sampleRate)
        {
            // Not implemented because asio driver has to be configured externally on runtime.
        }

        private void SoundEngineAdapter_OnSampleRateChanged(double sampleRate)
        {
            AudioInput.SampleRate = sampleRate;
            AudioOutput.SampleRate = sampleRate;
            RaiseOnSampleRateChanged(sampleRate);
        }

        /// <summary>
        /// Every input and output channel is resized to the preferred size only; min and max are
        /// just passed on in the event.
        /// </summary>
        private void SoundEngineAdapter_OnBufferSizeChanged(int min, int max, int preferred)
        {
            foreach (SoundEngine3.AudioProcessing.Channel ch in AudioInput.Channels)
            {
                ch.SetBufferSize(preferred);
            }
            foreach (SoundEngine3.AudioProcessing.Channel ch in AudioOutput.Channels)
            {
                ch.SetBufferSize(preferred);
            }
            RaiseOnBufferSizeChanged(min, max, preferred);
        }

        /// <summary>
        /// Handshake with Stop: the callback sets bufferUpdating on entry and clears it on both
        /// exits, and Stop sets requiredClose and then spins until bufferUpdating is false.
        /// </summary>
        private volatile bool bufferUpdating = false;
        private volatile bool requiredClose = false;

        private unsafe void driver_BufferUpdate(object sender, EventArgs e)
        {
            bufferUpdating = true;
            // The barrier makes the bufferUpdating write visible before requiredClose is read, so
            // Stop cannot miss a callback that has just started.
            Thread.MemoryBarrier();

            if (requiredClose)
            {
                bufferUpdating = false;
                return;
            }

            AsioDriver driver = sender as AsioDriver;

            if (m_currentDriver.NumberInputChannels != m_last_input_channels)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                m_last_input_channels = m_currentDriver.NumberInputChannels;

                // The input channel set is rebuilt at the preferred size and each channel is
                // registered again as a named AudioInput.
                AudioInput.SetChannels(m_last_input_channels, m_currentDriver.BufferSizex.PreferredSize);
                this.ClearInputs();
                for (int i = m_currentDriver.NumberInputChannels - 1; i >= 0; i--)
                {
                    string name = m_currentDriver.InputChannels[i].Name;
                    AudioInput.Channels[i].Name = name;
                    AudioInput input = new AudioInput(this, AudioInput.Channels[i], name);
                    AddInput(input);
                }
                RaiseOnInputChannelChanged(m_last_input_channels);
            }

            if (m_currentDriver.NumberOutputChannels != m_last_output_channels)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                m_last_output_channels = m_currentDriver.NumberOutputChannels;

                AudioOutput.SetChannels(m_last_output_channels, m_currentDriver.BufferSizex.PreferredSize);
                for (int i = AudioOutput.Channels.Length - 1; i >= 0; i--)
                {
                    AudioOutput.Channels[i].Name = m_currentDriver.OutputChannels[i].Name;
                }
                RaiseOnOutputChannelChanged(m_last_output_channels);
            }

            // Only a change in preferred size is detected here; a change to min or max alone
            // leaves the cached values as they were.
            if (m_currentDriver.BufferSizex.PreferredSize != m_last_buffer_size)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                m_last_buffer_size = m_currentDriver.BufferSizex.PreferredSize;
                m_last_min_buffer_size = m_currentDriver.BufferSizex.MinSize;
                m_last_max_buffer_size = m_currentDriver.BufferSizex.MaxSize;

                SoundEngineAdapter_OnBufferSizeChanged(
                    m_currentDriver.BufferSizex.MinSize,
                    m_currentDriver.BufferSizex.MaxSize,
                    m_currentDriver.BufferSizex.PreferredSize);
            }

            // m_last_sampleRate starts at 0, so the first callback always takes this branch and
            // sets the rate on input and output, here and again in
            // SoundEngineAdapter_OnSampleRateChanged.
            if (m_last_sampleRate != m_currentDriver.SampleRate)
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                m_last_sampleRate = m_currentDriver.SampleRate;

                AudioInput.SampleRate = m_currentDriver.SampleRate;
                AudioOutput.SampleRate = m_currentDriver.SampleRate;

                SoundEngineAdapter_OnSampleRateChanged(m_currentDriver.SampleRate);
            }

            // Output starts each block as silence, so listeners that write nothing leave zeros.
            foreach (SoundEngine3.AudioProcessing.Channel ch in AudioOutput.Channels)
            {
                Array.Clear(ch.Samples, 0, ch.Samples.Length);
            }

            // Copies BufferSize samples per input channel from the driver into the engine's double
            // buffers, indexed from last to first.
            for (int i = driver.NumberInputChannels - 1; i >= 0; i--)
            {
                fixed (double* pOut = AudioInput.Channels[i].Samples)
                {
                    BlueWave.Interop.Asio.Channel t = driver.InputChannels[i];
                    for (int k = driver.InputChannels[i].BufferSize - 1; k >= 0; k--)
                    {
                        pOut[k] = t[k];
                    }
                }
            }

            // Listeners read AudioInput and fill AudioOutput during this call.
            RaiseOnBufferUpdate(AudioOutput);

            for (int i = driver.NumberOutputChannels - 1; i >= 0; i--)
            {
                BlueWave.Interop.Asio.Channel t = driver.OutputChannels[i];
                fixed (double* pOut = AudioOutput.Channels[i].Samples)
                {
                    // The length comes from the engine channel, which was sized to the preferred
                    // size; each double is narrowed to float for the driver.
                    for (int k = AudioOutput.Channels[i].Samples.Length - 1; k >= 0; k--)
                    {
                        t[k] = (float)pOut[k];
                    }
                }
            }
            bufferUpdating = false;
        }

        public override void Start()
        {
            // Throws if no device is set. requiredClose is cleared only after the driver starts,
            // so callbacks in that gap return at once.
            m_currentDriver.Start();
            requiredClose = false;
            mStarted = true;
        }

        public override void Stop()
        {
            // Stop busy-waits on the callback thread instead of blocking on a lock; the driver is
            // stopped only after the current block finishes.
            requiredClose = true;
            Thread.MemoryBarrier();
            while (bufferUpdating) ; // wait until not updating to avoid crash
            m_currentDriver.Stop();
            mStarted = false;
        }

        public override void Dispose()
        {
            if (m_currentDriver != null)
            {
                // Only releases the driver; it is not stopped and its buffers are not disposed
                // first.
                m_currentDriver.Release();
            }
        }

        public override void GetGUIControls(List<ParameterProperties> uiControls)
        {
            ButtonParameter openasioSettings = new ButtonParameter(null, false);
            openasioSettings.Toggle = false;
            openasioSettings.ButtonText = "Open ASIO settings";
            // The button opens the driver's own control panel. Rate or buffer changes made there
            // reach the engine through the change checks in the next callback.
            openasioSettings.OnButtonValueChanged += new Action<bool>((state) =>
            {
                m_currentDriver.ShowControlPanel();
            });
            uiControls.Add(openasioSettings);
        }
    }
}
