using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SoundEngine3;
using SoundEngine3.AudioProcessing;

using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;

namespace SoundEngine3.AudioIO
{
    /// <summary>
    /// Base class for all Audio Drivers.
    /// </summary>
    public abstract class BaseAudioDriver : SoundEngineObject, IPuginOwner, IDisposable
    {
        private AudioManager mAudioManager;
        private List<SoundDevice> mAvailableSoundDevices;
        private ReadOnlyCollection<SoundDevice> mAvailableSoundDevicesReadOnly;

        private List<AudioInput> mAudioInputs;
        private ReadOnlyCollection<AudioInput> mAudioInputsReadOnly;

        /// <summary>
        /// The minimum buffer size.
        /// </summary>
        public abstract int MinimumBufferSize { get; }
        /// <summary>
        /// The maximum buffer size.
        /// </summary>
        public abstract int MaximumBufferSize { get; }
        /// <summary>
        /// The preferred buffer size.
        /// </summary>
        public abstract int PreferredBufferSize { get; }
        /// <summary>
        /// The current sample rate.
        /// </summary>
        public abstract double SampleRate { get; }
        /// <summary>
        /// The amount of input channels.
        /// </summary>
        public abstract int InputChannels { get; }
        /// <summary>
        /// The amount of output channels.
        /// </summary>
        public abstract int OutputChannels { get; }

        /// <summary>
        /// Initializes the selected device driver.
        /// </summary>
        /// <param name="bufferSize">The buffer size.</param>
        /// <param name="sampleRate">The desired samplerate.</param>
        public abstract void Initialize(int bufferSize, int sampleRate);
        /// <summary>
        /// Sets the selected sound device.
        /// If null unsure you instance the audio device with the Initialize method again.
        /// </summary>
        /// <param name="soundDevice">Can be null.</param>
        public abstract void SetSoundDevice(SoundDevice soundDevice);
        /// <summary>
        /// Starts the audio device processing.
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Stops the audio device processing.
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// True or false if the audio device is processing the audio.
        /// </summary>
        public abstract bool Started { get; }

        /// <summary>
        /// Dispose everything.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// The audio buffer given to the engine.
        /// </summary>
        protected BaseAudioBuffer AudioInput { get; private set; }
        /// <summary>
        /// The audio buffer received from the engine.
        /// </summary>
        protected BaseAudioBuffer AudioOutput { get; private set; }

        /// <summary>
        /// The audio manager used in the parent engine.
        /// </summary>
        public AudioManager AudioManager
        {
            get
            {
                return this.mAudioManager;
            }
        }

        /// <summary>
        /// The name of the driver.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Occurs when the audio buffer size has changed.
        /// </summary>
        public event EventOnBufferChanged OnBufferSizeChanged;
        /// <summary>
        /// Occurs when the input audio channel amount has changed.
        /// </summary>
        public event EventOnChannelsChannged OnInputChannelChanged;
        /// <summary>
        /// Occurs when the output audio channel amount has changed.
        /// </summary>
        public event EventOnChannelsChannged OnOutputChannelChanged;
        /// <summary>
        /// Occurs when the SampleRate changed.
        /// </summary>
        public event EventOnSampleRateChanged OnSampleRateChanged;
        /// <summary>
        /// Occurs when the audio driver is requesting new audio buffer.
        /// </summary>
        public event EventOnBuffer OnBufferUpdate;
        /// <summary>
        /// Gets all available sound devices available.
        /// </summary>
        public ReadOnlyCollection<SoundDevice> AvailableSoundDevices
        {
            get
            {
                return mAvailableSoundDevicesReadOnly;
            }
        }

        /// <summary>
        /// The device and input lists are wrapped once. ReadOnlyCollection is a live view over a
        /// list, so later AddSoundDevice and AddInput calls appear through AvailableSoundDevices
        /// and AudioInputs. The input and output buffers are created once for the driver's
        /// lifetime.
        /// </summary>
        public BaseAudioDriver(string name)
        {
            this.Name = name;
            mAvailableSoundDevices = new List<SoundDevice>();
            mAvailableSoundDevicesReadOnly = new ReadOnlyCollection<SoundDevice>(mAvailableSoundDevices);
            mAudioInputs = new List<AudioInput>();
            mAudioInputsReadOnly = new ReadOnlyCollection<AudioInput>(mAudioInputs);
            AudioInput = new BaseAudioBuffer(this);
            AudioOutput = new BaseAudioBuffer(this);
        }

        protected void AddSoundDevice(SoundDevice device)
        {
            mAvailableSoundDevices.Add(device);
        }

        /// <summary>
        /// Adds the input to the list, then hands it this driver.
        /// </summary>
        protected void AddInput(AudioInput input)
        {
            mAudioInputs.Add(input);
            input.SetAudioDriver(this);
        }

        /// <summary>
        /// Only empties the list. The removed inputs are not told about it.
        /// </summary>
        protected void ClearInputs()
        {
            mAudioInputs.Clear();
        }

        /// <summary>
        /// If any handler throws, every handler is detached before Crash is called. This keeps a
        /// failing handler from running again on each following buffer, so no updates reach
        /// subscribers until they subscribe again.
        /// </summary>
        protected void RaiseOnBufferUpdate(BaseAudioBuffer output)
        {
            if (OnBufferUpdate != null)
            {
                try
                {
                    OnBufferUpdate(output);
                }
                catch (Exception ex)
                {
                    OnBufferUpdate = null;
                    Crash(new Exception("Critical crash while processing audio.", ex));
                }
            }
        }

        protected void RaiseOnSampleRateChanged(double sampleRate)
        {
            if (OnSampleRateChanged != null) OnSampleRateChanged(sampleRate);
        }

        /// <summary>
        /// Only the preferred size is forwarded. min and max are not passed to handlers.
        /// </summary>
        protected void RaiseOnBufferSizeChanged(int min, int max, int preferred)
        {
            if (OnBufferSizeChanged != null) OnBufferSizeChanged(preferred);
        }

        protected void RaiseOnInputChannelChanged(int channels)
        {
            if (OnInputChannelChanged != null) OnInputChannelChanged(channels);
        }

        protected void RaiseOnOutputChannelChanged(int channels)
        {
            if (OnOutputChannelChanged != null) OnOutputChannelChanged(channels);
        }

        /// <summary>
        /// Internal entry points that forward to the virtual hooks below. The hooks do nothing by
        /// default.
        /// </summary>
        internal void StartRecording(AudioInput audioInput)
        {
            OnStartRecording(audioInput);
        }

        internal void SetAudioManager(AudioManager audioManager)
        {
            mAudioManager = audioManager;
        }

        internal void StopRecording(AudioInput audioInput)
        {
            OnStopRecording(audioInput);
        }

        protected virtual void OnStartRecording(AudioInput audioInput)
        {

        }

        protected virtual void OnStopRecording(AudioInput audioInput)
        {

        }

        /// <summary>
        /// Gets all audio driver controls.
        /// </summary>
        /// <param name="uiControls"></param>
        public virtual void GetGUIControls(List<ParameterProperties> uiControls)
        {

        }

        /// <summary>
        /// Find a audio input channel.
        /// </summary>
        /// <param name="id">The id or name of the channel.</param>
        /// <returns></returns>
        public Channel FindAudioInputChannel(string id)
        {
            // Searches from the last channel to the first, so with duplicate names the last one
            // wins. The match is exact, using string Equals, and null is returned when nothing
            // matches.
            for (int i = AudioInput.Channels.Length - 1; i >= 0; i--)
            {
                Channel channel = AudioInput.Channels[i];
                if (channel.Name.Equals(id)) return channel;
            }
            return null;
        }

        /// <summary>
        /// Gets all audio input channels registered in this driver.
        /// </summary>
        public ReadOnlyCollection<AudioInput> AudioInputs
        {
            get
            {
                return mAudioInputsReadOnly;
            }
        }
    }
}
