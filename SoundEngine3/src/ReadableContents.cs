/*
 * Defines the objects that tie the audio engine together: a description of a sound device, a
 * context object handed to DSP code, and the engine itself. SoundEngine builds and wires its
 * managers in a fixed order, relays driver format changes to the mixer and every used synthesizer
 * and effect, and runs queued actions on the audio buffer callback. SoundEngineContext holds a
 * reference to the engine and forwards timing, format and file queries to it. Only one engine may
 * exist at a time, and Dispose releases that slot.
 */
using SoundEngine3.DspPlugins;
using System.Collections.Generic;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;
using SoundEngine3.DspPlugins.Meta;
using System.Diagnostics;
using SoundEngine3.AudioFile;
using System;
using System.IO;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.Internal;
using SoundEngine3.Debug;
using SoundEngine3.MIDI;

namespace SoundEngine3
{
    /// <summary>
    /// Doesn't require disposing.
    /// </summary>
    public class SoundDevice : IPlugin<BaseAudioDriver>, IDisposable
    {
        public BaseAudioDriver PluginOwner { get; internal set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Platform specific identifier for the device.
        /// Could be an integer.
        /// Could be a silly browser identifier..
        /// Could be a string!
        /// </summary>
        public object DeviceIdentifier { get; private set; }

        /// <summary>
        /// Stores the name, owning driver and identifier as given. The constructor does no
        /// validation, so any of them may be null.
        /// </summary>
        public SoundDevice(string name, BaseAudioDriver nativeDriver, object deviceIdentifier)
        {
            this.Name = name;
            this.PluginOwner = nativeDriver;
            this.DeviceIdentifier = deviceIdentifier;
        }

        /// <summary>
        /// A plain cast: a wrong T throws InvalidCastException. For a boxed value type, T must be
        /// the exact type, so an identifier stored as int cannot be read as long.
        /// </summary>
        public T GetDeviceIdentifier<T>()
        {
            return (T)this.DeviceIdentifier;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Passed around to all SoundEngine DSP devices.
    /// This can be used to post methods to the main logic thread (See Post()).
    /// </summary>
    public class SoundEngineContext
    {
        /// <summary>
        /// The engine every member of this context reads from or forwards to.
        /// </summary>
        private SoundEngine3.SoundEngine mSoundEngine;

        internal SoundEngine SoundEngine
        {
            get { return this.mSoundEngine; }
        }

        public SoundEngineContext(SoundEngine3.SoundEngine soundEngine)
        {
            this.mSoundEngine = soundEngine;
        }

        /// <summary>
        /// Must run after the engine's Sequencer exists, because it subscribes to the sequencer's
        /// buffer-begin event. The engine constructor calls it as its last step.
        /// </summary>
        internal void Initialize()
        {
            this.mSoundEngine.Sequencer.OnBufferBegin += new Action(Sequencer_OnBufferBegin);
        }


        /// <summary>
        /// Relays the sequencer's buffer-begin signal to this context's OnBufferBegin subscribers,
        /// and does nothing if there are none.
        /// </summary>
        private void Sequencer_OnBufferBegin()
        {
            if (this.OnBufferBegin != null)
                this.OnBufferBegin();
        }

        public event Action OnBufferBegin;

        public double PpqPosition
        {
            get { return this.mSoundEngine.Sequencer.Time.PpqPosition; }
        }
        public double PpqResolution
        {
            get { return this.mSoundEngine.Sequencer.Time.PpqResolution; }
        }
        public int BufferSize
        {
            get { return this.mSoundEngine.AudioManager.PreferredBufferSize; }
        }
        public int OutputChannels
        {
            get { return this.mSoundEngine.AudioManager.OutputChannels; }
        }
        public double SampleRate
        {
            get { return this.mSoundEngine.AudioManager.SampleRate; }
        }
        public double SamplesPerBeat
        {
            get { return this.mSoundEngine.Sequencer.SamplesPerBeat; }
        }
        public double Tempo
        {
            get { return this.mSoundEngine.Sequencer.Time.Tempo; }
        }
        internal BaseDspPluginCollectionManager DspPluginManager
        {
            get { return this.mSoundEngine.DspPluginManager; }
        }
        internal ParameterProperties LastChangedParameter
        {
            get { return this.mSoundEngine.LastChangedParameter; }
            set { this.mSoundEngine.LastChangedParameter = value; }
        }
        /// <summary>
        /// Both lock objects are static on SoundEngine, so every context and engine shares the same
        /// two locks.
        /// </summary>
        public object SoundLocker
        {
            get { return SoundEngine.SoundLocker; }
        }
        public object RenderLocker
        {
            get { return SoundEngine.RenderLocker; }
        }
        internal List<BaseDspPluginInstance> UsedEffects
        {
            get { return this.mSoundEngine.m_allUsedEffects; }
        }
        internal List<BaseDspPluginInstance> UsedSynthesizers
        {
            get { return this.mSoundEngine.m_allUsedSynthesizers; }
        }

        public bool IsPlaying
        {
            get { return this.mSoundEngine.IsPlaying; }
        }

        public int RecordSession
        {
            get { return this.mSoundEngine.RecordSession; }
        }

        /// <param name="sourceSampleRate">Samplerate of souce</param>
        public double SampleRatePitch(double sourceSampleRate)
        {
            // The constant is ln 2, so the factor equals 2^(GlobalPitch/12), which doubles with
            // every 12 units. For example, a 44100 Hz source on a 48000 Hz engine with GlobalPitch
            // 12 gives 44100/48000 × 2 = 1.8375; with GlobalPitch 0 it gives 0.91875.
            return sourceSampleRate / SampleRate * Math.Exp(0.69314718 * this.mSoundEngine.Sequencer.Time.GlobalPitch / (double)12);
        }

        public AudioFilePathBase CreateAudioSampleByStream(Stream stream)
        {
            return this.mSoundEngine.AudioSampleManager.CraeteAudioSampleByStream(stream);
        }

        public bool FileSupported(Stream stream)
        {
            return this.mSoundEngine.AudioSampleManager.FileSupported(stream);
        }
        public bool FileTypeSupported(string file)
        {
            return this.mSoundEngine.AudioSampleManager.FileTypeSupported(file);
        }

        public double PPQ_To_Samples(double ppq)
        {
            return this.mSoundEngine.Sequencer.PPQ_To_Samples(ppq);
        }

        public double Samples_To_PPQ(double samples)
        {
            return this.mSoundEngine.Sequencer.Samples_To_PPQ(samples);
        }

        internal void RaiseError(ParameterizedAudioInstance parameterizedAudioInstance, string message, string title)
        {
            this.mSoundEngine.RaiseError(parameterizedAudioInstance, message, title);
        }

        public double Samples_To_MS(double samples)
        {
            return this.mSoundEngine.Sequencer.Samples_To_MS(samples);
        }

        public double MS_To_Samples(double ms)
        {
            // Computed here from the current sample rate rather than through the sequencer. For
            // example, 10 ms at 48000 Hz gives 480 samples.
            return ms * this.SampleRate / 1000.0;
        }

        /// <summary>
        /// The value passed by ref is this method's own parameter, so reassigning it inside the
        /// handler does not reach the caller.
        /// </summary>
        public void ProcessShortData(MidiData data, long timestamp)
        {
            this.SoundEngine.MidiHandler.ProcessShortData(ref data, timestamp);
        }

        /// <summary>
        /// The action is queued, not run. It runs at the start of the engine's next audio buffer
        /// callback.
        /// </summary>
        public void Post(Action method)
        {
            this.SoundEngine.Post(method);
        }

        public bool UserInfoEnabled
        {
            get { return this.mSoundEngine.UserInfoEnabled; }
        }

        public void WriteUserInfo(string info)
        {
            this.mSoundEngine.WriteUserInfo(info);
        }
    }

    /// <summary>
    /// The central engine object. Its constructor enforces that only one exists at a time and wires
    /// the managers together; after that, each audio buffer callback drives posted actions, video
    /// sync, the mixer and loop-back notification.
    /// </summary>
    public class SoundEngine : IDisposable
    {

        /// <summary>
        /// Static, so shared by every engine and every context; the instance properties SoundLocker
        /// and RenderLocker return these objects.
        /// </summary>
        public static readonly object SoundLocker_ = new object();
        public static readonly object RenderLocker_ = new object();

        private ITimeInfo mTimeInfo;

        public event Action<Exception> OnCrash;
        public event Action<SequencerState> OnSequencerStateChanged;

        /// <summary>
        /// Indicates the Engine instance that was last used to alter a DSP parameter. This can be useful when the
        /// DSP generates its own output, but need to display a value used by other instances.
        /// </summary>
        private SoundEngine3.DspPlugins.Meta.ParameterProperties mLastChangedParameter;
        public ParameterProperties LastChangedParameter
        {
            get
            {
                return this.mLastChangedParameter;
            }
            // Raises OnParameterChangedByUser on every assignment, including repeats of the same
            // value and null.
            internal set
            {
                this.mLastChangedParameter = value;

                if (this.OnParameterChangedByUser != null)
                    this.OnParameterChangedByUser(value);
            }
        }
        public event Action<ParameterProperties> OnParameterChangedByUser;

        public ReadableContents ReadableContents { get; private set; }

        public SequenceEngine Sequencer { get; private set; }
        public AudioManager AudioManager { get; private set; }
        public VideoManager VideoManager { get; private set; }
        public MidiHandler MidiHandler { get; private set; }
        public BaseDspPluginCollectionManager DspPluginManager { get; private set; }
        public MixerBoard Mixerboard { get; private set; }

        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsRecording { get; private set; }

        public bool StopOnCycleEnd { get; set; }

        public event EventOnBuffer OnBuffer;
        public event Action OnLoopBack;

        /// <summary>
        /// Set at the start of the constructor and cleared at the end of Dispose. While it is set,
        /// a second constructor call throws.
        /// </summary>
        private static SoundEngine mSingleton = null;

        internal static SoundEngine Singleton
        {
            get
            {
                return SoundEngine.mSingleton;
            }
        }

        public static object SoundLocker
        {
            get
            {
                return SoundEngine.SoundLocker_;
            }
        }
        public static object RenderLocker
        {
            get
            {
                return SoundEngine.RenderLocker_;
            }
        }

        public AudioSampleManager AudioSampleManager { get; private set; }

        public SoundEngineContext SoundEngineContext { get; private set; }

        public SoundEngine(ITimeInfo timeInfo)
        {
            if (timeInfo == null)
                throw new ArgumentNullException("timeInfo");

            // Only one live engine is allowed. A new one can be created only after Dispose has
            // cleared the singleton.
            if (SoundEngine.mSingleton != null)
                throw new Exception("Right now only one SoundEngine instance is supported.");

            SoundEngine.mSingleton = this;
            this.mTimeInfo = timeInfo;

            AudioSampleManager = new AudioSampleManager();
            AudioManager = new AudioManager();

            AudioManager.OnBufferSizeChanged += AudioIO_OnBufferSizeChanged;
            AudioManager.OnInputChannelChanged += AudioIO_OnInputChannelChanged;
            AudioManager.OnOutputChannelChanged += AudioIO_OnOutputChannelChanged;
            AudioManager.OnSampleRateChanged += AudioIO_OnSampleRateChanged;

            this.SoundEngineContext = new SoundEngineContext(this);

            // The sequencer is created after the context and before MidiHandler and
            // DspPluginManager, and it receives this engine.
            Sequencer = new SequenceEngine(this, timeInfo);
          
            MidiHandler = new MidiHandler(this.SoundEngineContext);

            DspPluginManager = new BaseDspPluginCollectionManager(this);

            AudioManager.OnBufferUpdate += SoundEngine_OnBuffer;

            Mixerboard = new MixerBoard(this);

            VideoManager = new VideoManager();
            VideoManager.OnBufferUpdate += VideoManager_OnBufferUpdate;

            // Called last, because Initialize subscribes to an event on the Sequencer created
            // above.
            this.SoundEngineContext.Initialize();
        }

        /// <summary>
        /// Updates the time info first, then the mixer, then every used synthesizer, then every
        /// used effect. The three other format handlers below follow the same
        /// mixer-then-synths-then-effects order.
        /// </summary>
        void AudioIO_OnSampleRateChanged(double sampleRate)
        {
            this.mTimeInfo.SampleRate = sampleRate;

            Mixerboard.ChangeSampleRate(sampleRate);
            foreach (BaseDspPluginInstance dspSynth in DspPluginManager.GetAllUsedDspSynthesizers())
                dspSynth.ChangeSampleRate(sampleRate);
            foreach (BaseDspPluginInstance dspEffe in DspPluginManager.GetAllUsedDspEffects())
                dspEffe.ChangeSampleRate(sampleRate);

            Log.Debug(this, "Sample rate set to " + sampleRate);
        }

        void AudioIO_OnInputChannelChanged(int channels)
        {
            Mixerboard.ChangeInputChannels(channels);
            foreach (BaseDspPluginInstance dspSynth in DspPluginManager.GetAllUsedDspSynthesizers())
                dspSynth.ChangeInputChannels(channels);
            foreach (BaseDspPluginInstance dspEffe in DspPluginManager.GetAllUsedDspEffects())
                dspEffe.ChangeInputChannels(channels);

            Log.Debug(this, "Imput channel count set to " + channels);
        }

        /// <summary>
        /// A set, so each recordable source is held at most once. The insert and remove methods
        /// below throw on a duplicate insert and on removing a missing source.
        /// </summary>
        private HashSet<IRecordableSource> mRecordableSouorces = new HashSet<IRecordableSource>();

        //lock SoundLocker before coll (see Merdia)
        internal void _InsertRecordableSource(IRecordableSource recordableSource)
        {
            if (this.mRecordableSouorces.Contains(recordableSource))
                throw new Exception("Recordable source already added");

            this.mRecordableSouorces.Add(recordableSource);
        }
        //lock SoundLocker before coll (see Merdia)
        internal void _RemoveRecordableSource(IRecordableSource recordableSource)
        {
            if (!this.mRecordableSouorces.Contains(recordableSource))
                throw new Exception("Recordable source not added, can not remove");

            this.mRecordableSouorces.Remove(recordableSource);
        }

        public IEnumerable<IRecordableSource> RecordableSources
        {
            get
            {
                return this.mRecordableSouorces;
            }
        }

        public bool UserInfoEnabled { get; set; }

        public event Action<string> UserInfo;

        public void WriteUserInfo(string info)
        {
            if (this.UserInfo != null)
                this.UserInfo(info);
        }

        void AudioIO_OnOutputChannelChanged(int channels)
        {
            Mixerboard.ChangeOutputChannels(channels);
            foreach (BaseDspPluginInstance dspSynth in DspPluginManager.GetAllUsedDspSynthesizers())
                dspSynth.ChangeOutputChannels(channels);
            foreach (BaseDspPluginInstance dspEffe in DspPluginManager.GetAllUsedDspEffects())
                dspEffe.ChangeOutputChannels(channels);

            Log.Debug(this, "Output channel count set to " + channels);
        }

        private void AudioIO_OnBufferSizeChanged(int bufferSize)
        {
            Mixerboard.ChangeBufferSize(bufferSize);
            foreach (BaseDspPluginInstance dspSynth in DspPluginManager.GetAllUsedDspSynthesizers())
                dspSynth.ChangeBufferSize(bufferSize);
            foreach (BaseDspPluginInstance dspEffe in DspPluginManager.GetAllUsedDspEffects())
                dspEffe.ChangeBufferSize(bufferSize);

            Log.Debug(this, "Buffer size set to " + bufferSize);
        }

        /// <summary>
        /// The numbers are only starting capacities; the lists grow past them.
        /// </summary>
        internal List<BaseDspPluginInstance> m_allUsedSynthesizers = new List<BaseDspPluginInstance>(64);
        internal List<BaseDspPluginInstance> m_allUsedEffects = new List<BaseDspPluginInstance>(64);

        internal List<ParameterizedAudioInstance> mAllDsp = new List<ParameterizedAudioInstance>(128);

        internal UniqueIdentityManager<ParameterizedAudioInstance> mAllParameterizedAudioInstances = new UniqueIdentityManager<ParameterizedAudioInstance>();

        /// <summary>
        /// Post appends to mPostsBuffered under the lock. Each buffer callback moves those actions
        /// to mPosts and runs them outside the lock. An action posted while another is running
        /// lands in mPostsBuffered and so waits for the next buffer.
        /// </summary>
        private List<Action> mPostsBuffered = new List<Action>();
        private List<Action> mPosts = new List<Action>();

        private void SoundEngine_OnBuffer(BaseAudioBuffer outputAudio)
        {
            // Takes the whole pending batch at once, so actions are run in the order they were
            // posted.
            lock (this)
            {
                mPosts.AddRange(mPostsBuffered);
                mPostsBuffered.Clear();
            }

            // Runs in post order; a method that throws is dropped and the rest are left for
            // the next buffer.
            while (mPosts.Count > 0)
            {
                Action post = mPosts[0];
                mPosts.RemoveAt(0);
                post();
            }

            // Per buffer, in this order: posted actions, video clock sync, OnBuffer subscribers,
            // mixer processing, then the loop-back check.
            this.VideoManager.SyncNanoSeconds(this.mTimeInfo.NanoSeconds);
            
            if (this.OnBuffer != null)
                this.OnBuffer(outputAudio);

            Mixerboard.Process(outputAudio);

            // The flag is cleared before OnLoopBack is raised, so each time the sequencer reaches
            // the end produces one notification.
            if (Sequencer.ReachedTheEnd)
            {
                Sequencer.ReachedTheEnd = false;
                if (this.OnLoopBack != null)
                    this.OnLoopBack();
            }
        }


        internal void Post(Action method)
        {
            lock (this)
            {
                mPostsBuffered.Add(method);
            }
        }

        private void VideoManager_OnBufferUpdate(VideoBuffer videoBuffer, double nanoSecond)
        {
            Sequencer.ProcessVideo(videoBuffer, nanoSecond);
        }

        /// <summary>
        /// Throws if already playing. From either stopped or paused, it starts the sequencer and
        /// reports Playing.
        /// </summary>
        public void Play()
        {
            if (!this.IsPlaying)
            {
                Sequencer.Play();
                this.IsPlaying = true;
                this.IsPaused = false;
                if (this.OnSequencerStateChanged != null)
                    this.OnSequencerStateChanged(SequencerState.Playing);
            }
            else
                throw new SoundEngine3InternalException("Can not play while playing.");
        }
        /// <summary>
        /// The check is only on IsPlaying, so calling this while stopped also throws, not only
        /// while paused.
        /// </summary>
        public void Pause()
        {
            if (this.IsPlaying)
            {
                Sequencer.Pause();
                this.IsPlaying = false;
                this.IsPaused = true;
                if (this.OnSequencerStateChanged != null)
                    this.OnSequencerStateChanged(SequencerState.Paused);
            }
            else
                throw new SoundEngine3InternalException("Can not pause when it is paused.");
        }
        /// <summary>
        /// Can be called in any state and always raises the Stop event.
        /// </summary>
        public void Stop()
        {
            Sequencer.Stop();
            this.IsPlaying = false;
            this.IsPaused = false;
            if (this.OnSequencerStateChanged != null)
                this.OnSequencerStateChanged(SequencerState.Stop);
        }
        /// <summary>
        /// Throws if already recording. Each successful start adds one to RecordSession, so the
        /// first recording is session 1. StopRecord leaves the counter unchanged.
        /// </summary>
        public void Record()
        {
            if (!this.IsRecording)
            {
                if (!this.IsPlaying && !this.IsPaused)
                {
                    this.IsRecording = true;
                }
                else
                {
                    this.IsRecording = true;
                }
                this.RecordSession += 1;
            }
            else
                throw new SoundEngine3InternalException("Can not record when it is already recording.");
        }
        public void StopRecord()
        {
            this.IsRecording = false;
        }

        public int RecordSession { get; private set; }

        /// <summary>
        /// The sequencer, video, MIDI and DSP managers are disposed while holding SoundLocker. The
        /// mixer and the audio manager are disposed afterwards, outside the lock. Clearing the
        /// singleton last allows a new engine to be constructed.
        /// </summary>
        public void Dispose()
        {
            lock (SoundEngine.SoundLocker)
            {
                Sequencer.Dispose();
                VideoManager.Dispose();
                MidiHandler.Dispose();
                DspPluginManager.Dispose();
            }

            Mixerboard.Dispose();
            AudioManager.Dispose();

            SoundEngine.mSingleton = null;
        }

        /// <summary>
        /// Sized from the output channel count and preferred buffer size in effect at the time of
        /// the call.
        /// </summary>
        public SoundEngine3.AudioProcessing.BaseAudioBuffer CreateOutputBuffer(object owner)
        {

            BaseAudioBuffer outputBuffer = new BaseAudioBuffer(owner);
            outputBuffer.SetChannels(this.AudioManager.OutputChannels, this.AudioManager.PreferredBufferSize);
            return outputBuffer;
        }

        /// <summary>
        /// A linear scan from the newest entry, so if two instances share an ID the later-added one
        /// is returned. Returns null when no instance matches.
        /// </summary>
        public ParameterizedAudioInstance GetParameterizedAudioInstance(int byId)
        {
            for (int i = this.mAllDsp.Count - 1; i >= 0; i--)
            {
                ParameterizedAudioInstance parameterized = this.mAllDsp[i];
                if (parameterized.ID == byId)
                    return parameterized;
            }
            return null;
        }

        /// <summary>
        /// Both this and RaiseError only raise their event; with no subscriber, the error is
        /// dropped silently.
        /// </summary>
        internal void Crash(Exception error)
        {
            if (OnCrash != null)
                OnCrash(error);
        }

        public event Action<object, string, string> OnComponentError;

        internal void RaiseError(object component, string message, string title)
        {
            if (OnComponentError != null)
                OnComponentError(component, message, title);
        }
    }
}
