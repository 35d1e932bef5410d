using SharpDepend.Storage;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.Debug;
using SoundEngine3.DspPlugins.Attributes;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;
using SoundEngine3.VideoProcessing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace SoundEngine3.DspPlugins
{
    public abstract class BaseDspPluginInstance : ParameterizedAudioInstance, IAudioProcessor, IVideoProcessor, IDisposable
    {
        /// <summary>
        /// Shared placeholder track, created once for the whole process and passed a null second
        /// argument.
        /// </summary>
        public static Track Dummy { get; } = new Track("DUMMY", null);

        [Obsolete("This will be removed in the stable release")]
        public virtual int DataCount { get { return 0; } }

        #region Virtual methods and properties
        /// <summary> Gets the audio notifier implementation for this DSP plugin instance, if any. </summary>
        public virtual AudioNotifier GetAudioNotifier() { return null; }

        /// <summary> Returns true if this instance is supporting video processing, false otherwise. </summary>
        public bool SupportVideoProcessing { get; set; }
        /// <summary> Returns true if this instance is supporting audio processing, false otherwise. </summary>
        public bool SupportAudioProcessing { get; set; }

        /// <summary> Processes the video buffer by rendering the video data into the specified output. This method gets called in the main video rendering thread. 
        /// <para>Throws a <see cref="NotImplementedException"/> if this instance does not support video processing (e.g. 'SupportVideoProcessing' equals false) </para> </summary>
        public virtual void Process(VideoBuffer input, VideoBuffer output) { throw new NotImplementedException(); }
        /// <summary> Processes the video buffer by rendering the video data into the same buffer that was passed to this method. This method gets called in the main video rendering thread. 
        /// <para>Throws a <see cref="NotImplementedException"/> if this instance does not support video processing (e.g. 'SupportVideoProcessing' equals false) </para> </summary>
        public virtual void Process(VideoBuffer buffer) { throw new NotImplementedException(); }

        /// <summary> Notifies this instance and its user interface adapter that the parameters have been loaded. </summary>
        public void RaiseParametersLoaded()
        {
            OnParametersLoaded();
            UIAdapter?.RaiseParametersLoaded();
        }

        /// <summary> Occurs when the plugin has been succesfully loaded and the UI data can be assigned. This method is being called after 'OnLoaded()' method. </summary>
        public virtual void OnParametersLoaded() { }

        /// <summary> Gets the number of user interface data for this DSP plugin. Data count is maximum 255. </summary>
        public virtual int UIDataCount { get { return UIAdapter != null ? UIAdapter.UIDataCount : 0; } }

        /// <summary> Tells the user interface adapter that loading of data begins. </summary>
        public void BeginLoadData() { UIAdapter?.BeginLoadData(); }
        /// <summary> Saves the user interface data for this effect. Do not overide this method if this instance does not implement the user interface, use 'SaveData' method otherwise. </summary>
        public void SaveDataUI(CustomNode toNode) { UIAdapter?.SaveDataUI(toNode); }
        /// <summary> Loads the user interface data for this effect. Do not overide this method if this instance does not implement the user interface, use 'LoadData' method otherwise. </summary>
        public void LoadDataUI(CustomNode fromNode) { UIAdapter?.LoadDataUI(fromNode); }
        /// <summary> Tells the user interface adapter that loading of data has ended. </summary>
        public void EndLoadData() { UIAdapter?.EndLoadData(); }
        /// <summary> Occurs to save custom data for this plugin instance to a node. </summary>
        public virtual void SaveData(CustomNode toNode) { }
        /// <summary> Occurs to load custom data for this plugin instance from a node. </summary>
        public virtual void LoadData(CustomNode fromNode) { }

        /// <summary> Occurs every time any parameter has changed. Arguments represent the ID and new value. This method will be called before 'BaseAudioBuffer.HasAudio'. </summary>
        [Obsolete("This will be removed in the stable release")]
        public virtual void SetData(int index, string data) { }        

        /// <summary> Occurs when the host has loaded this plugin instance. This method will be called after 'BaseAudioBuffer.HasAudio'. </summary>
        public virtual void OnLoaded() { }

        /// <summary> Returns the default note name/label from the specified note key. The default is: "C" and a number depending on the note key. </summary>
        public virtual string GetNoteKeyLabel(int noteKey)
        {
            // Labels only multiples of 12; for example, key 24 gives "C2" and key 25 gives an
            // empty string.
            if (noteKey % 12 == 0) return "C" + (noteKey / 12);
            return string.Empty;
        }
        #endregion

        public void AddProgram(Program program) { mPrograms.Add(program); }
        readonly List<Program> mPrograms;
        readonly ReadOnlyCollection<Program> mProgramsReadOnly;
        /// <summary>
        /// Static map keyed by instance, holding for each attribute type the value saved by
        /// BeginSetTemporaryValue. An entry for an instance exists only while at least one override
        /// is open.
        /// </summary>
        static Dictionary<BaseDspPluginInstance, Dictionary<Type, object>> mCurrentTemporaryAttributeChanger = new Dictionary<BaseDspPluginInstance, Dictionary<Type, object>>();

        public ReadOnlyCollection<Program> Programs { get { return mProgramsReadOnly; } }

        public BaseDspUIPluginAdapter UIAdapter { get; private set; }

        /// <summary> Returns the name of this DSP plugin. </summary>
        public string Name { get { return DspPlugin.Name; } }
        /// <summary> Return true, if this instance has GUI, false if not. </summary>
        public virtual bool HasGui { get; private set; }

        /// <summary> Sets the UI adapter for this instance, sets if HasGUI = true. </summary>
        public void SetUIAdapter(BaseDspUIPluginAdapter uiAdapter)
        {
            // The exception names "UIAdapter", not the parameter name.
            if (uiAdapter == null) throw new ArgumentNullException("UIAdapter");
            UIAdapter = uiAdapter;
            uiAdapter.SetDspPlugin(this);
            HasGui = true;
        }

        InstanceCounter ICOUNTER;
        /// <summary> Gets the parent DSP plugin. This can not be null. Only specified at instantiation. </summary>
        public DspPluginInfo DspPlugin { get; private set; }

        /// <summary> Gets if this DSP plugin is still deleted or not. This should be automaticly detected and removed from memory. </summary>
        public bool IsDeleted { get; internal set; }
        /// <summary> Gets if this plugin instance is used in a synthesizer or as insert mixer effect. </summary>
        public bool IsInUse { get { return MixerChannel != null || this.SoundEngineContext.UsedEffects.Contains(this); } }

        MixerChannel m_connectedToMixer;
        /// <summary> Gets or sets the mixer channel in the connection/routing matrix as an insert effect. </summary>
        public MixerChannel MixerChannel
        {
            get { return m_connectedToMixer; }
            set
            {
                // Reassigning the same channel does nothing and raises no event.
                if (m_connectedToMixer != value)
                {
                    lock (SoundEngineContext.SoundLocker)
                    {
                        // Detaches from the old channel before attaching to the new one, all under
                        // the sound lock, so the audio thread never sees the plugin on two
                        // channels.
                        if (m_connectedToMixer != null)
                        {
                            // The old channel must still list this plugin. If it does not, the
                            // routing state is inconsistent and this throws before any change is
                            // made.
                            if (!m_connectedToMixer.ContainsSynth(this))
                                throw new Exception("Something wrong. Synthesizer trying to disconnect from last mixer channel but failed.");
                            m_connectedToMixer.RemoveSynth(this);
                            SoundEngineContext.UsedSynthesizers.Remove(this);
                        }
                        m_connectedToMixer = value;
                        if (m_connectedToMixer != null)
                        {
                            m_connectedToMixer.AddSynth(this);
                            SoundEngineContext.UsedSynthesizers.Add(this);
                            RaiseOnMixerChannelChanged(this, value);
                        }
                        else RaiseOnMixerChannelChanged(this, null);
                    }
                }
            }
        }
        public event Action<BaseDspPluginInstance, MixerChannel> OnMixerChannelChanged;
        void RaiseOnMixerChannelChanged(BaseDspPluginInstance dsp, MixerChannel newMixerChannel) { if (OnMixerChannelChanged != null) OnMixerChannelChanged.Invoke(dsp, newMixerChannel); }

        List<MidiMessage> midiMessages;
        /// <summary>
        /// Incoming events wake an idle instance, so ProcessOutput renders again after silence.
        /// </summary>
        public override void ProcessEvents(List<MidiMessage> midiMessages)
        {
            mIdle = false;
            base.ProcessEvents(midiMessages);
        }

        #region Direct MIDI event support
        /// <summary>
        /// Reuses the single-element midiMessages list, overwriting slot 0. Calls are serialized by
        /// the sound lock, and the slot is written while the lock is held.
        /// </summary>
        public void PressNote(byte noteKey, byte velocity, double deltaFrame)
        {
            // MidiMessage is copied from the static NoteOn template and then changed, so the
            // fields are set on the copy in msg.
            MidiMessage msg = MidiMessage.NoteOn;
            msg.MidiData.Parameter1 = noteKey;
            msg.MidiData.Parameter2 = velocity;
            msg.DeltaFrame = deltaFrame;

            lock (SoundEngineContext.SoundLocker)
            {
                midiMessages[0] = msg;
                ProcessEvents(midiMessages);

            }
        }
        public void ReleaseNote(byte noteKey, byte velocity, double deltaFrame)
        {
            MidiMessage msg = MidiMessage.NoteOff;
            msg.MidiData.Parameter1 = noteKey;
            msg.MidiData.Parameter2 = velocity;
            msg.DeltaFrame = deltaFrame;

            lock (SoundEngineContext.SoundLocker)
            {
                midiMessages[0] = msg;
                ProcessEvents(midiMessages);

            }
        }
        #endregion

        public void InitializeHostContext(object hostContext)
        {
            // Without an adapter set through SetUIAdapter the host context is ignored.
            if (HasGui)
                UIAdapter.InitializeHostContext(hostContext);
        }

        List<string> mErrors;
        /// <summary> Returns if this instance has any errors. </summary>
        public bool HasErrors { get { return mErrors.Count > 0; } }
        /// <summary> Returns all errors as a readonly collection. </summary>
        public IEnumerable<string> Errors { get { return mErrors; } }
        public void AddError(string message) { mErrors.Add(message); }
        public void ClearErros() { mErrors.Clear(); }

        #region Attributes
        Dictionary<Type, BaseAttribute> mAttributesMap;
        
        /// <summary>
        /// Only one attribute per concrete type is allowed; adding a second of the same type
        /// throws.
        /// </summary>
        protected void AddAttribute(BaseAttribute attribute) { mAttributesMap.Add(attribute.GetType(), attribute); }
        #endregion


        #region Temporary values
        /// <summary>
        /// Saves the attribute's current raw value and applies the given one. Returns false when no
        /// attribute of type T was added; a marker is still stored, so
        /// EndSetTemporaryValue&lt;T&gt; must follow either way. A second Begin for the same T
        /// before End throws.
        /// </summary>
        public bool BeginSetTemporaryValue<T>(object value) where T : BaseAttribute
        {
            if (!mCurrentTemporaryAttributeChanger.ContainsKey(this)) mCurrentTemporaryAttributeChanger.Add(this, new Dictionary<Type, object>());
            if (mCurrentTemporaryAttributeChanger[this].ContainsKey(typeof(T))) throw new Exception("Attribute is already begining to temporary change value. EndSetTemporaryValue<T>() must be called first.");
            T att = GetAttribute<T>();
            if (att != null)
            {
                mCurrentTemporaryAttributeChanger[this][typeof(T)] = att.RawValue;
                att.RawValue = value;
                return true;
            }
            else
            {
                // The marker records that there was nothing to restore, so End skips the
                // write-back.
                mCurrentTemporaryAttributeChanger[this][typeof(T)] = BaseAttribute.Null;
            }
            return false;
        }
        /// <summary>
        /// Restores the value saved by Begin and removes the entry. The whole per-instance map is
        /// dropped when this was its last open override, which keeps the static map from holding
        /// instances.
        /// </summary>
        public void EndSetTemporaryValue<T>() where T : BaseAttribute
        {
            if (!mCurrentTemporaryAttributeChanger.ContainsKey(this) || !mCurrentTemporaryAttributeChanger[this].ContainsKey(typeof(T))) throw new Exception("Attribute is not temporary changing the value. BeginSetTemporaryValue<T>() must be called first.");
            object value = mCurrentTemporaryAttributeChanger[this][typeof(T)];
            if (value != BaseAttribute.Null) GetAttribute<T>().RawValue = value;
            if (mCurrentTemporaryAttributeChanger[this].Count <= 1) mCurrentTemporaryAttributeChanger.Remove(this);
            else mCurrentTemporaryAttributeChanger[this].Remove(typeof(T));
        }
        /// <summary>
        /// Lookup is by exact runtime type as added in AddAttribute; a subclass instance is not
        /// found under its base type. Returns null when absent.
        /// </summary>
        public T GetAttribute<T>() where T : BaseAttribute
        {
            Type t = typeof(T);
            if (!mAttributesMap.ContainsKey(t)) return default(T);
            return (T)(object)mAttributesMap[t];
        }
        #endregion

        public BaseDspPluginInstance(SoundEngineContext soundengine, DspPluginInfo dspPlugin) : base(soundengine)
        {
            ICOUNTER = new InstanceCounter(this);

            DspPlugin = dspPlugin;
            // Allocated with exactly one element so PressNote and ReleaseNote can overwrite index
            // 0 without allocating.
            midiMessages = new List<MidiMessage>(1);
            midiMessages.Add(MidiMessage.Default);
            mAttributesMap = new Dictionary<Type, BaseAttribute>();
            mErrors = new List<string>();

            mPrograms = new List<Program>();
            mProgramsReadOnly = new ReadOnlyCollection<Program>(mPrograms);

            // The instance subscribes to the engine event here and unsubscribes in Dispose.
            soundengine.SoundEngine.OnSequencerStateChanged += SoundEngine_OnSequencerStateChanged;
        }

        private void SoundEngine_OnSequencerStateChanged(SequencerState state)
        {
            if (state == SequencerState.Stop)
                OnStoped();
        }

        protected virtual void OnStoped() { }

        #region Plugin information and settings
        /// <summary> Gets the version of this plugin. </summary>
        public abstract Version Version { get; }
        /// <summary> Gets information about this plugin. </summary>
        public abstract string PluginInfo { get; }

        /// <summary> Occurs when the buffer size has changed. </summary>
        public abstract void ChangeBufferSize(int bufferSize);
        /// <summary> Occurs when the sample rate has changed. </summary>
        public abstract void ChangeSampleRate(double sampleRate);
        /// <summary> Occurs when the number of input channels has changed. </summary>
        public abstract void ChangeInputChannels(int channels);
        /// <summary> Occurs when the number of output channels has changed. </summary>
        public abstract void ChangeOutputChannels(int channels);
        #endregion

        #region Processing
        volatile bool mProcessing;
        int mProcessingTimeWidthAudio;

        /// <summary> Process output on main audio thread. </summary>
        public abstract void Process(BaseAudioBuffer input, BaseAudioBuffer output);
        /// <summary> Process internal processing status on main rendering thread. </summary>
        public abstract BaseAudioBuffer OnProcessOutput();
        
        bool mIdle;
        public bool IsIdle { get { return mIdle; } }
        /// <summary> Process output on main video thread. </summary>
        public void ProcessOutput()
        {
            if (mIdle) return;
            mProcessing = true;
            mProcessedOutput = OnProcessOutput();
            mProcessing = false;
            if (mProcessedOutput.HasAudio())
                mProcessingTimeWidthAudio = 0;
            else
            {
                // The silent frame count is taken from channel 0, so the output must have at least
                // one channel.
                mProcessingTimeWidthAudio += mProcessedOutput.Channels[0].BufferSize;
                if ((double)mProcessingTimeWidthAudio > mProcessedOutput.SampleRate * 2.0)
                {
                    mProcessingTimeWidthAudio = 0;
                    mIdle = true;
                }
            }
        }

        BaseAudioBuffer mProcessedOutput;
        int mErrorCount = 0;
        /// <summary>
        /// Invalid output is cleared and still returned, so the mixer gets silence. The error is
        /// raised only on the first occurrence per instance; later ones just increment the count.
        /// </summary>
        public BaseAudioBuffer GetProcessedOutput()
        {
            if (!mProcessedOutput.IsValid())
            {
                mErrorCount++;
                mProcessedOutput.Clear();
                if (mErrorCount == 1)
                    RaiseError("Caltenex Studio detected invalid audio from DSP...", "DSP problems");
                return mProcessedOutput; //Buffers are already cleared.
            }
            return mProcessedOutput;
        }
        public void Process(BaseAudioBuffer buffer) { throw new NotImplementedException(); }
        #endregion

        public virtual void Dispose()
        {
            SoundEngineContext.SoundEngine.OnSequencerStateChanged -= SoundEngine_OnSequencerStateChanged;
        }

        /// <summary> Shows, or brings to front the host window. </summary>
        public void ShowWindow(object application) { SoundEngineContext.DspPluginManager.ShowDspPluginInstance(application, this); }

        /// <summary>
        /// Each flag part is included only when it is true.
        /// </summary>
        public string DebugInfo { get { return string.Format("{0} - {1}, {2}", Name, IsInUse ? "IsInUse:" + IsInUse : string.Empty, IsDeleted ? "IsDeleted" + IsDeleted : string.Empty); } }
        public override string ToString() { return Name; }
    }
}
