/*
 * Holds the registered audio drivers, keeps one sound device selected at a time and re-raises that
 * device's driver events as its own. SetPluginDevice stops and detaches the old driver first.
 * Under SoundEngine.SoundLocker it then subscribes to the new device's owning driver, assigns the
 * device and initializes it, restarting playback when the old driver had been running. Buffer
 * requests pass through mCurrentAudioDriver_BufferUpdate, which takes the same lock, so a device
 * switch and a buffer update through this manager do not overlap. Device and input listings are
 * refilled into reused lists each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.Internal;
using SharpDepend;

namespace SoundEngine3.AudioIO
{
    /// <summary>
    /// Manages audio information.
    /// </summary>
    public sealed class AudioManager : IPluginCollectionManager<BaseAudioDriver, SoundDevice>, IDisposable
    {
        /// <summary>
        /// Owner of CurrentDevice, or null when no device is selected; each driver-backed property
        /// below then returns 0.
        /// </summary>
        private BaseAudioDriver mCurrentAudioDriver;
        private List<BaseAudioDriver> mAllAudioDrivers;

        /// <summary>
        /// Reused on every Plugins read; the read-only wrapper is a view over this list, so each
        /// refill changes what every holder of the wrapper sees.
        /// </summary>
        private List<SoundDevice> mTempAvailableSoundDevices;
        private ReadOnlyCollection<SoundDevice> mTempAvailableSoundDevicesReadOnly;

        /// <summary>
        /// Reused list that AudioInputs clears and refills on each read.
        /// </summary>
        private List<AudioInput> mAudioInputs;
        private NoneAudioInput mNone;

        public int MinimumBufferSize
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.MinimumBufferSize;
            }
        }
        public int MaximumBufferSize
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.MaximumBufferSize;
            }
        }
        public int PreferredBufferSize
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.PreferredBufferSize;
            }
        }
        public double SampleRate
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.SampleRate;
            }
        }
        public int InputChannels
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.InputChannels;
            }
        }
        public int OutputChannels
        {
            get
            {
                if (mCurrentAudioDriver == null) return 0;
                return mCurrentAudioDriver.OutputChannels;
            }
        }
        /// <summary>
        /// Tells the audio device to stop returning audio data.
        /// </summary>
        public bool Paused { get; set; }

        public SoundDevice CurrentDevice { get; private set; }

        /// <summary>
        /// Gets the none audio input instance.
        /// This is useful when you need a default value or don't have anything to select.
        /// </summary>
        public NoneAudioInput NoneAudioInputInstance
        {
            get
            {
                return mNone;
            }
        }

        /// <summary>
        /// Gets all audio inputs available in all audio drivers.
        /// </summary>
        public IEnumerable<AudioInput> AudioInputs
        {
            get
            {
                // The same list instance is returned on every read and refilled each time, with
                // the none input always first.
                mAudioInputs.Clear();
                mAudioInputs.Add(mNone);
                // The field is copied once so the null check and AddRange both use the same
                // driver.
                var driver = mCurrentAudioDriver;
                if (driver != null)
                {
                    mAudioInputs.AddRange(driver.AudioInputs);
                }
                return mAudioInputs;
            }
        }

        /// <summary>
        /// Gets all audio drivers available.
        /// </summary>
        public IEnumerable<SoundDevice> Plugins
        {
            get
            {
                // Lists the devices of every added driver in the order the drivers were added, not
                // only those of the current one.
                mTempAvailableSoundDevices.Clear();
                for (int i = 0; i < mAllAudioDrivers.Count; i++)
                {
                    BaseAudioDriver audioDriver = mAllAudioDrivers[i];
                    mTempAvailableSoundDevices.AddRange(audioDriver.AvailableSoundDevices);
                }

                return mTempAvailableSoundDevicesReadOnly;
            }
        }

        /// <summary>
        /// Gets all audio drivers added.
        /// </summary>
        public IEnumerable<BaseAudioDriver> Managers { get { return mAllAudioDrivers; } }

        public event EventOnBufferChanged OnBufferSizeChanged;
        public event EventOnChannelsChannged OnInputChannelChanged;
        public event EventOnChannelsChannged OnOutputChannelChanged;
        public event EventOnSampleRateChanged OnSampleRateChanged;
        public event EventOnBuffer OnBufferUpdate;

        /// <summary>
        /// The capacities are only starting sizes; the lists grow past them.
        /// </summary>
        public AudioManager()
        {
            mAllAudioDrivers = new List<BaseAudioDriver>(16);
            mAudioInputs = new List<AudioInput>(128);
            mNone = new NoneAudioInput();
            mTempAvailableSoundDevices = new List<SoundDevice>(128);
            mTempAvailableSoundDevicesReadOnly = new ReadOnlyCollection<SoundDevice>(mTempAvailableSoundDevices);
        }

        public void RefreshPlugins()
        {
        }

        /// <summary>
        /// Adds a audio driver.
        /// </summary>
        /// <param name="pluginManager">The driver.</param>
        public void AddPluginManager(BaseAudioDriver pluginManager)
        {
            // Null and duplicate drivers are rejected; an accepted driver gets a back-reference to
            // this manager.
            if (pluginManager == null) throw new ArgumentNullException("pluginManager");
            if (mAllAudioDrivers.Contains(pluginManager)) throw new Exception("Audio driver already added.");
            mAllAudioDrivers.Add(pluginManager);
            pluginManager.SetAudioManager(this);
        }

        /// <summary>
        /// Sets the first audio device available.
        /// </summary>
        public void SetFirstPluginDevice()
        {
            // Plugins.First throws InvalidOperationException when no driver offers a device;
            // catching it leaves the current selection unchanged.
            try
            {
                var device = Plugins.First();
                SetPluginDevice(device);
            }
            catch (InvalidOperationException)
            {
                // Well there is no audio devices available =/
            }
        }

        /// <summary>
        /// Sets the current audio device.
        /// </summary>
        /// <param name="soundDevice">The selected device.</param>
        public void SetPluginDevice(SoundDevice soundDevice)
        {
            // Uses a default buffer of 2048 and a rate of 44100 Hz.
            SetPluginDevice(soundDevice, 2048, 44100);
        }

        /// <summary>
        /// Sets the current audio device.
        /// </summary>
        /// <param name="soundDevice">The selected device.</param>
        public void SetPluginDevice(SoundDevice soundDevice, int bufferSize, int sampleRate)
        {
            // Reselecting the current device returns at once, even when a different buffer size or
            // sample rate is passed; passing null with nothing selected also returns.
            if (CurrentDevice == soundDevice) return;
            bool started = false;
            if (mCurrentAudioDriver != null)
            {
                // Remembers whether the old driver was running so the new one can be started
                // afterwards.
                started = mCurrentAudioDriver.Started;
                if (started)
                {
                    try
                    {
                        mCurrentAudioDriver.Stop();
                    }
                    catch (Exception exc)
                    {
                        // stop() should never cause a exception, but dll import errors :/
                        Log.Error(this, exc);
                    }
                }
                // The old driver loses its device before its events are unhooked, and the fields
                // are cleared so a failure below leaves no stale selection.
                mCurrentAudioDriver.SetSoundDevice(null);
                mCurrentAudioDriver.OnBufferUpdate -= mCurrentAudioDriver_BufferUpdate;
                mCurrentAudioDriver.OnBufferSizeChanged -= mCurrentAudioDriver_OnBufferSizeChanged;
                mCurrentAudioDriver.OnInputChannelChanged -= mCurrentAudioDriver_OnInputChannelChanged;
                mCurrentAudioDriver.OnOutputChannelChanged -= mCurrentAudioDriver_OnOutputChannelChanged;
                mCurrentAudioDriver.OnSampleRateChanged -= mCurrentAudioDriver_OnSampleRateChanged;
                mCurrentAudioDriver = null;
                CurrentDevice = null;
            }

            if (soundDevice != null)
            {
                // Handlers are swapped and the device initialized under the lock the buffer
                // callback also holds.
                lock (SoundEngine.SoundLocker)
                {
                    mCurrentAudioDriver = soundDevice.PluginOwner;
                    mCurrentAudioDriver.OnBufferUpdate += mCurrentAudioDriver_BufferUpdate;
                    mCurrentAudioDriver.OnBufferSizeChanged += mCurrentAudioDriver_OnBufferSizeChanged;
                    mCurrentAudioDriver.OnInputChannelChanged += mCurrentAudioDriver_OnInputChannelChanged;
                    mCurrentAudioDriver.OnOutputChannelChanged += mCurrentAudioDriver_OnOutputChannelChanged;
                    mCurrentAudioDriver.OnSampleRateChanged += mCurrentAudioDriver_OnSampleRateChanged;

                    try
                    {
                        mCurrentAudioDriver.SetSoundDevice(soundDevice);
                        mCurrentAudioDriver.Initialize(bufferSize, sampleRate);
                        CurrentDevice = soundDevice;
                    }
                    catch (Exception e)
                    {
                        // On failure the new driver's handlers are removed and the manager ends
                        // with no device; the old driver stays stopped and detached.
                        mCurrentAudioDriver.OnBufferUpdate -= mCurrentAudioDriver_BufferUpdate;
                        mCurrentAudioDriver.OnBufferSizeChanged -= mCurrentAudioDriver_OnBufferSizeChanged;
                        mCurrentAudioDriver.OnInputChannelChanged -= mCurrentAudioDriver_OnInputChannelChanged;
                        mCurrentAudioDriver.OnOutputChannelChanged -= mCurrentAudioDriver_OnOutputChannelChanged;
                        mCurrentAudioDriver.OnSampleRateChanged -= mCurrentAudioDriver_OnSampleRateChanged;
                        mCurrentAudioDriver = null;
                        CurrentDevice = null;
                        throw new Exception("Error while setting audio device: " + e.Message);
                    }
                }

                // Started only when the previous driver was running, and outside the lock.
                if (started) mCurrentAudioDriver.Start();
            }
        }

        /// <summary>
        /// Find a audio input from its name.
        /// </summary>
        /// <param name="audioInput">The exacly same names audio input.</param>
        /// <returns>Returns null if its not found.</returns>
        public AudioInput GetAudioInputByName(string audioInput)
        {
            // Matching is by exact, case-sensitive Equals over the refreshed list, which includes
            // the none input.
            foreach (var item in AudioInputs)
            {
                if (item.Name.Equals(audioInput)) return item;
            }
            return null;
        }

        /// <summary>
        /// Create a dummy audio input. Used to indicate you are using a device that is not loaded.
        /// </summary>
        /// <param name="audioInputName"></param>
        /// <returns></returns>
        public NotAvailableAudioInput CreateDummyAudioInput(string audioInputName)
        {
            return new NotAvailableAudioInput(audioInputName);
        }

        /// <summary>
        /// Each of these handlers re-raises the selected driver's event to this manager's
        /// subscribers, and does nothing when there are none.
        /// </summary>
        void mCurrentAudioDriver_OnBufferSizeChanged(int bufferSize)
        {
            if (OnBufferSizeChanged != null) OnBufferSizeChanged(bufferSize);
        }

        void mCurrentAudioDriver_OnInputChannelChanged(int channels)
        {
            if (OnInputChannelChanged != null) OnInputChannelChanged(channels);
        }

        void mCurrentAudioDriver_OnOutputChannelChanged(int channels)
        {
            if (OnOutputChannelChanged != null) OnOutputChannelChanged(channels);
        }

        void mCurrentAudioDriver_OnSampleRateChanged(double sampleRate)
        {
            if (OnSampleRateChanged != null) OnSampleRateChanged(sampleRate);
        }

        /// <summary>
        /// Runs under SoundEngine.SoundLocker. While paused, the output is cleared instead of
        /// filled, so the device does not replay the previous buffer.
        /// </summary>
        void mCurrentAudioDriver_BufferUpdate(BaseAudioBuffer output)
        {
            lock (SoundEngine.SoundLocker)
            {
                if (Paused)
                {
                    // Make sure not to leave the old output
                    output.Clear();
                    return;
                }

                if (OnBufferUpdate != null) OnBufferUpdate(output);
            }
        }

        public void Start()
        {
            if (mCurrentAudioDriver != null) mCurrentAudioDriver.Start();
        }

        public void Stop()
        {
            if (mCurrentAudioDriver != null) mCurrentAudioDriver.Stop();
        }

        public bool Started
        {
            get
            {
                return mCurrentAudioDriver != null && mCurrentAudioDriver.Started;
            }
        }

        /// <summary>
        /// Disposes every driver except the current one, deselects the device, which stops it if it
        /// is running, and disposes the current driver last.
        /// </summary>
        public void Dispose()
        {
            var currentDriver = CurrentDevice != null ? CurrentDevice.PluginOwner : null;
            for (int i = mAllAudioDrivers.Count - 1; i >= 0; i--)
            {
                var driver = mAllAudioDrivers[i];
                if (CurrentDevice == null || CurrentDevice.PluginOwner != driver) driver.Dispose();
            }
            // Don't wait for the gc :)
            SetPluginDevice(null);
            if (currentDriver != null) currentDriver.Dispose();
        }
    }
}
