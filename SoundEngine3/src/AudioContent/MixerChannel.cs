/*
 * Mixes one channel of the mixer. Each time Process runs, it clears a private buffer and sums into
 * it the channels routed in, the connected audio input and the outputs of its synthesizers. It
 * then runs its effects in order in place. Finally it adds the result, with volume and pan
 * applied, into the caller's buffer, and fills two 128-point meter arrays. Volume and pan are
 * parameters whose direct setters write into a MixerChannelProcessData struct, which the static
 * Process (or the native one) reads and updates each block. Solo and Mute change the mute state of
 * every channel on the engine's Mixerboard. HasProcessed must be cleared through ResetProcessed
 * between cycles, because a channel that has already run only merges its buffer into the others it
 * feeds.
 */
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.Debug;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SoundEngine3.AudioContent {
public class MixerChannel : ParameterizedAudioInstance, IAudioProcessor, IRecordableSource {
/// <summary>
/// The static constructor sets this to -1, and the channel constructor copies it into Color, so
/// changing it affects only channels created afterward.
/// </summary>
public static int DefaultColor { get;set; }
/// <summary>
/// Only changes membership; Process reads the synthesizers on each block through the read-only
/// Synthesizers view over this same list.
/// </summary>
internal void AddSynth(BaseDspPluginInstance dsp){
mSynthesizers.Add(dsp);
}
internal void RemoveSynth(BaseDspPluginInstance dsp){
mSynthesizers.Remove(dsp);
}
internal bool ContainsSynth(BaseDspPluginInstance dsp){
return (mSynthesizers.Contains(dsp));
}
private List<BaseDspPluginInstance> mSynthesizers;
InstanceCounter ICOUNTER;
static MixerChannel()
        {
            DefaultColor= -1;
        }
        private double mVolume;
        /// <summary>
        /// The setter clamps to the parameter range 0 to 1.25 before storing, so 1.5 becomes 1.25
        /// and -0.2 becomes 0.
        /// </summary>
        public double Volyme{
            get { 
				return mVolyme.RawValue; }
            set {
                if (value > mVolyme.MaxValue) { mVolyme.RawValue = mVolyme.MaxValue; }
                else if (value < mVolyme.MinValue) { mVolyme.RawValue = mVolyme.MinValue; }
                else { mVolyme.RawValue = value; }
            }
}
        /// <summary>
        /// After clamping to -1..1, the value is also written to data.Pan, which Process uses as
        /// the fixed pan position, while mPan's direct setter feeds data.mCurrentPan, the ramp
        /// target.
        /// </summary>
        public double Pan {
			get { return mPan.RawValue; }
            set {
                if (value > mPan.MaxValue) { value = mPan.MaxValue; }
                else if (value < mPan.MinValue) { value = mPan.MinValue; }
                mPan.RawValue = value;
                data.Pan = value;
            }
        }
        private MixerChannelProcessData data = new MixerChannelProcessData();
        /// <summary>
        /// Per-channel state shared by reference with the static or native Process; the "Old"
        /// fields hold the last block's values, so that gain and pan changes are ramped across the
        /// next block.
        /// </summary>
        public struct MixerChannelProcessData
        {
            /// <summary>
            /// Linear gain made from the volume percentage through SoundMath in the volume
            /// parameter's direct setter.
            /// </summary>
            public double mCurrentVolyme;
            public double mOldVolyme;
            public double mCurrentPan;
            public double mOldPan;
            public bool Mute;
            public double Pan;
            /// <summary>
            /// Sample stride between meter points, set by ChangeBufferSize as buffer size divided
            /// by 128.
            /// </summary>
            public int m_offset;
            public int VisualatorAudio_Length;
        }
private bool mActive;
/// <summary>
/// Raises OnPropertyChanged on every assignment, even when the value does not change; Process does
/// nothing while this is false.
/// </summary>
public bool Active { get{return mActive;} set{mActive=value; if(OnPropertyChanged!=null)OnPropertyChanged();}}
private bool mSolo;
        /// <summary>
        /// mSolo is stored before Mute is touched, so the Mute setter sees the channel as soloed or
        /// not soloed consistently. Turning solo on unmutes this channel, unmutes the master unless
        /// the master is soloed, and mutes every other channel that is not soloed. Turning it off
        /// unmutes everything only when no channel, master included, is still soloed.
        /// </summary>
        public bool Solo {
            get { return mSolo; }
            set {
                if (mSolo != value) {
                    mSolo = value;
                    if (value) {
                        Mute = false;
                        if (SoundEngineContext.SoundEngine.Mixerboard.MasterMixerChannel != this && !SoundEngineContext.SoundEngine.Mixerboard.MasterMixerChannel.mSolo)
                            SoundEngineContext.SoundEngine.Mixerboard.MasterMixerChannel.Mute = false;
                        for (int i = 0; i < SoundEngineContext.SoundEngine.Mixerboard.MixerChannels.Count; i++) {
                            MixerChannel ch = SoundEngineContext.SoundEngine.Mixerboard.MixerChannels[i];
                            if (ch != this && !ch.mSolo)
                                ch.Mute = true;
                        }
                    } else {
                        // Counts soloed channels: the master plus each channel in MixerChannels.
                        // For example, if two channels were soloed and one turns off, num is 1, so
                        // no one is unmuted.
                        int num = SoundEngineContext.SoundEngine.Mixerboard.MasterMixerChannel.mSolo?1:0;
                        for (int i = 0; i < SoundEngineContext.SoundEngine.Mixerboard.MixerChannels.Count; i++) {
                            MixerChannel ch = SoundEngineContext.SoundEngine.Mixerboard.MixerChannels[i];
                            num +=ch.mSolo?1:0;
                        }
                        if (num == 0) {
                            SoundEngineContext.SoundEngine.Mixerboard.MasterMixerChannel.Mute = false;
                            for (int i = 0; i < SoundEngineContext.SoundEngine.Mixerboard.MixerChannels.Count; i++) {
                                SoundEngineContext.SoundEngine.Mixerboard.MixerChannels[i].Mute = false;
                            }
                        }
                    }
                    if (OnPropertyChanged != null)
                        OnPropertyChanged();
                }
            }
        }
private bool mMute;
        public bool Mute {
            get { return mMute; }
            set {
                if (mMute != value) {
                    // Muting a soloed channel drops its solo first, so that an unmute of all
                    // channels done by Solo does not undo this mute.
                    if (value && Solo) Solo = false;
                    mMute = value;
                    // Mirrored into the process data, so the mixing stage skips adding to the
                    // output while the meter arrays are still filled.
                    data.Mute = value;
                    if (OnPropertyChanged != null)
                        OnPropertyChanged();
                }
            }
        }
private bool mFXEnable;
        /// <summary>
        /// Read by Process: when false, the effects chain and the silence counter are skipped.
        /// </summary>
        public bool FXEnable {
            get { return mFXEnable; }
            set {
                if (mFXEnable != value) {
                    mFXEnable = value;
                    if (OnPropertyChanged != null)
                        OnPropertyChanged();
                }
            }
        }
/// <summary>
/// Ordered effects chain; Process runs it front to back, in place on the channel buffer.
/// </summary>
private List<BaseDspPluginInstance> m_effects;
/// <summary>
/// Under SoundLocker, it rejects an effect already in use, one already in this chain, or one in the
/// engine-wide m_allUsedEffects. This keeps each instance in at most one channel before it is added
/// to both lists.
/// </summary>
public void AddEffect(BaseDspPluginInstance effect)
        {
            if (effect == null)
                throw new ArgumentNullException("effect");
            lock(SoundEngineContext.SoundLocker)
            {
                if (effect.IsInUse)
                {
                    throw new SoundEngine3InternalException(
                        string.Format("Dsp '{0}' is already in use. It can not be added as an effect.", 
                        effect), 
                        SoundEngine3ErrorCode.DspAlreadyInUse);
                }

                if (m_effects.Contains(effect))
                { throw new DublicatedDspInstancesException(effect); }

                if (SoundEngineContext.SoundEngine.m_allUsedEffects.Contains(effect))
                { throw new DublicatedDspInstancesException(effect); }
                
                m_effects.Add(effect);
                SoundEngineContext.SoundEngine.m_allUsedEffects.Add(effect);
            }
        }
        /// <summary>
        /// The effect must be in both this chain and the engine-wide list; it is then removed from
        /// both and also passed to DspPluginManager.RemoveDspInstance.
        /// </summary>
        public void RemoveEffect(BaseDspPluginInstance effect)
        {
            if (effect == null)
                throw new ArgumentNullException("effect");

            lock (SoundEngineContext.SoundLocker)
            {
                if (!m_effects.Contains(effect))
                    throw new ArgumentException("Mixer channel dont contains that effect to remove.");

                if (!SoundEngineContext.SoundEngine.m_allUsedEffects.Contains(effect))
                    throw new ArgumentException("Mixer channel dont contains that effect to remove.");
                
                m_effects.Remove(effect);
                SoundEngineContext.SoundEngine.m_allUsedEffects.Remove(effect);
                SoundEngineContext.DspPluginManager.RemoveDspInstance(effect);
            }
        }
        /// <summary>
        /// The index is checked against the count before removal, and then the effect is removed
        /// and reinserted. Moving A to 2 in [A,B,C] gives [B,C] and then [B,C,A].
        /// </summary>
        public void SetEffectIndex(BaseDspPluginInstance effect, int index)
        {
            if (effect == null)
                throw new ArgumentNullException("effect");

            lock (SoundEngineContext.SoundLocker)
            {
                if (index < 0 || index >= Effects.Count)
                    throw new IndexOutOfRangeException("Effect index out of range.");

                if (!m_effects.Contains(effect))
                    throw new SoundEngine3InternalException("Can not set effect index. Effect do not exist in mixer channel.");

                m_effects.Remove(effect);
                m_effects.Insert(index, effect);
            }
        }
        /// <summary>
        /// Throws instead of returning -1 when the effect is absent.
        /// </summary>
        public int GetEffectIndex(BaseDspPluginInstance effect)
        {
            if (effect == null)
                throw new ArgumentNullException("effect");

            lock (SoundEngineContext.SoundLocker)
            {

                if (!m_effects.Contains(effect))
                    throw new SoundEngine3InternalException("Can not set effect index. Effect do not exist in mixer channel.");

                return m_effects.IndexOf(effect);
            }
        }
        /// <summary>
        /// Reads through Effects, the read-only view over m_effects, so it sees the live chain.
        /// </summary>
        public BaseDspPluginInstance GetEffect(int index)
        {
            lock (SoundEngineContext.SoundLocker)
            {
                if (index < 0 || index >= Effects.Count)
                    throw new IndexOutOfRangeException("Effect index out of range.");

                return Effects[index];
            }
        }

        /// <summary>
        /// Walks backward because each RemoveEffect shrinks m_effects. The nested lock in
        /// RemoveEffect is taken again by the same thread, which a C# lock allows.
        /// </summary>
        public void ClearEffects()
        {
            lock (SoundEngineContext.SoundLocker)
            {
                for (int i = m_effects.Count - 1; i >= 0; i--)
                {
                    this.RemoveEffect(m_effects[i]);
                }
            }
        }
/// <summary>
/// Channels whose output is summed into this one; AddOuputTo and RemoveOuputFrom keep these lists
/// paired with the other channel's outgoing list.
/// </summary>
private List<MixerChannel> m_incommingMixerChannels;
        private List<MixerChannel> m_outgoingMixerChannels;
        AudioInput mAudioInputConnect;
        /// <summary>
        /// Null is rejected, so Process can call AudioInputConnect.IsAvailable without a check. On
        /// a change, the channel is detached from the old input before being attached to the new
        /// one; in the constructor the old value is null, so it is only added.
        /// </summary>
        public AudioInput AudioInputConnect
        {
            get { return mAudioInputConnect; }
            set {
                if (value == null)
                    throw new NullReferenceException("AudioInputConnect property can not be null. Use existed instance NoneAudioInput instead.");
                if (mAudioInputConnect != value)
                {
                    if (mAudioInputConnect != null)
                        mAudioInputConnect.RemoveConnectedMixerChannel(this);

                    mAudioInputConnect = value;
                    mAudioInputConnect.AddConnectedMixerChannel(this);
                }
            }
        }
        public string Name
        {
            get; set;
        }

        public int Color { get;set;}
        BaseAudioBuffer m_buffer;
        
        /// <summary>
        /// Length of both meter arrays; ChangeBufferSize uses it to derive the sample stride.
        /// </summary>
        const int VisualatorAudioSize = 128;
        public readonly double[] VisualatorAudioLeft = new double[VisualatorAudioSize];
        public readonly double[] VisualatorAudioRight = new double[VisualatorAudioSize];
        /// <summary>
        /// Peak absolute value over the 128 meter points, capped at 32767; for points -40000 and
        /// 100 the result is 32767.
        /// </summary>
        public double AudioAnalyzerLeft
        {
            get
            {
                double lpMasterEngineAudioLeftMax = 0, lpMasterEngineAudioLeftAbs;
                for (int i = VisualatorAudioLeft.Length - 1; i >= 0; i--)
                {
                    lpMasterEngineAudioLeftAbs = Math.Abs(VisualatorAudioLeft[i]);
                    if (lpMasterEngineAudioLeftAbs > lpMasterEngineAudioLeftMax)
                        lpMasterEngineAudioLeftMax = lpMasterEngineAudioLeftAbs;
                }
                if (lpMasterEngineAudioLeftMax > 32767)
                    lpMasterEngineAudioLeftMax = 32767;
                return lpMasterEngineAudioLeftMax;
            }
        }
        public double AudioAnalyzerRight
        {
            get
            {
                double lpMasterEngineAudioRightMax = 0, lpMasterEngineAudioRightAbs;
                for (int i = VisualatorAudioRight.Length - 1; i >= 0; i--)
                {
                    lpMasterEngineAudioRightAbs = Math.Abs(VisualatorAudioRight[i]);
                    if (lpMasterEngineAudioRightAbs > lpMasterEngineAudioRightMax)
                        lpMasterEngineAudioRightMax = lpMasterEngineAudioRightAbs;
                }
                if (lpMasterEngineAudioRightMax > 32767)
                    lpMasterEngineAudioRightMax = 32767;
                return lpMasterEngineAudioRightMax;
            }
        }
        public ReadOnlyCollection<BaseDspPluginInstance> Synthesizers { get; private set; }
        public ReadOnlyCollection<BaseDspPluginInstance> Effects { get; private set; }
        public ReadOnlyCollection<MixerChannel> IncommingMixerChannels { get; private set; }
        public ReadOnlyCollection<MixerChannel> OutgoingMixerChannels { get; private set; }

/// <summary>
/// CreateParameters must run before SetDefaultValues, because the Pan and Volyme setters read mPan
/// and mVolyme. The buffer is created by the engine for this channel before either of them runs.
/// </summary>
internal MixerChannel(SoundEngine soundengine, string name) : base(soundengine.SoundEngineContext)
        {
			ICOUNTER = new InstanceCounter(this);
            this.Name = name;
            this.AudioInputConnect = soundengine.AudioManager.NoneAudioInputInstance;
            this.RecordedAudio = null;
            mSynthesizers = new List<BaseDspPluginInstance>(32);
            Synthesizers = new ReadOnlyCollection<BaseDspPluginInstance>(mSynthesizers);
            m_effects = new List<BaseDspPluginInstance>(32);
            Effects = new ReadOnlyCollection<BaseDspPluginInstance>(m_effects);
            m_incommingMixerChannels = new List<MixerChannel>();
            IncommingMixerChannels = new ReadOnlyCollection<MixerChannel>(m_incommingMixerChannels);
            m_outgoingMixerChannels = new List<MixerChannel>();
            OutgoingMixerChannels = new ReadOnlyCollection<MixerChannel>(m_outgoingMixerChannels);
            m_buffer = SoundEngineContext.SoundEngine.CreateOutputBuffer(this);
            CreateParameters();
            SetDefaultValues();
            Color = DefaultColor;
        }

        /// <summary>
        /// Active and FXEnable are written through their fields, so no OnPropertyChanged event
        /// fires. IsRecordable goes through its setter, which does nothing if the value is already
        /// false.
        /// </summary>
        public void SetDefaultValues()
        {
            this.Pan = 0;
            this.Volyme = 1;
            this.mActive = true;
            this.mFXEnable = true;
            this.IsRecordable = false;
        }
        private ParameterPropertiesDirect mPan, mVolyme;
        /// <summary>
        /// Volume keeps the user percentage in mVolume and converts it with
        /// SoundMath.PercentageToDb and SoundMath.Volume into data.mCurrentVolyme, the gain that
        /// Process uses.
        /// </summary>
        void CreateParameters()
        {
            mVolyme = new ParameterPropertiesDirect(this);
            mVolyme.Label = "Volyme";
            mVolyme.DirectGet += () => { return mVolume; };
            mVolyme.DirectSet += (double value) =>
            {
                mVolume = value;
                double db = SoundMath.PercentageToDb(value);
                data.mCurrentVolyme = SoundMath.Volume(db);
                // The message shows the percent truncated to an integer, dB truncated to one
                // decimal and the gain to two, so a dB of -6.37 prints as -6.3. Anything below
                // -200 dB prints as -Inf.
                if (SoundEngineContext.UserInfoEnabled == true)
                {
                    if (db < -200)
                    {
                        SoundEngineContext.WriteUserInfo(string.Format("{0}% {1}dB {2}",
                            /*param1*/(int)((value) * 100),
                            /*param2*/"-Inf ",
                            /*param3*/(int)((data.mCurrentVolyme) * 100) / 100.0));
                    }
                    else
                    {
                        SoundEngineContext.WriteUserInfo(string.Format("{0}% {1}dB {2}",
                            /*param1*/(int)((value) * 100),
                            /*param2*/(int)(db * 10) / 10.0,
                            /*param3*/(int)((data.mCurrentVolyme) * 100) / 100.0));
                    }
                }
            } ;
            // Turned off so that ParameterizedAudioInstance.ChangedParameter does not write its
            // generic text over the message written above.
            mVolyme.AutoUserInfo = false;
            mVolyme.MinValue = 0;
            mVolyme.MaxValue = 1.25;
            // Starts at 0; SetDefaultValues then raises it to 1 through the clamping setter.
            mVolyme.RawValue = 0;
            this.AddParameter(mVolyme);

            mPan = new ParameterPropertiesDirect(this);
            mPan.Label = "Pan";
            // Pan reads and writes data.mCurrentPan directly, the target that Process ramps toward
            // from mOldPan.
            mPan.DirectGet += () => {
                return data.mCurrentPan;
            };                             
            mPan.DirectSet += (double value) =>
            {
                this.data.mCurrentPan = value;
            };
            mPan.MinValue = -1;
            mPan.MaxValue = 1;
            this.AddParameter(mPan);
        }

        /// <summary>
        /// A channel only produces audio from its own sources, so the in/out form is refused.
        /// </summary>
        public void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException("MixerChannel dont support process audio with input buffer. Use Process with output only.");
        }
        /// <summary>
        /// Set true after two seconds of silence; while it is true, effects are skipped until a
        /// synth or the buffer has audio again.
        /// </summary>
        bool mIdle;
        /// <summary>
        /// Set at the end of each active Process and cleared by ResetProcessed, so a channel routed
        /// into several others is computed once per cycle.
        /// </summary>
        internal bool HasProcessed { get; private set; }
        /// <summary>
        /// Nothing happens, and HasProcessed is not set, when the channel is inactive or has no
        /// buffer.
        /// </summary>
        public void Process(BaseAudioBuffer buffer)
        {
            if (Active && m_buffer != null)
            {
                m_buffer.Clear();
                for (int index = 0; index < IncommingMixerChannels.Count; index++)
                {
                    MixerChannel channel = IncommingMixerChannels[index];
                    // An incoming channel that has not run yet is processed straight into this
                    // buffer. One that already ran merges its internal buffer instead, so it is
                    // not processed again.
                    if (!channel.HasProcessed)
                    {
                        channel.Process(m_buffer);
                    }
                    else
                    {
                        channel.MergeProcessed(m_buffer);
                    }
                }
                // The input's single InputChannel is merged into every channel of the buffer.
                if (AudioInputConnect.IsAvailable)
                {
                    for (int i = 0; i < m_buffer.Channels.Length; i++)
                    {
                        m_buffer.Channels[i].Merge(AudioInputConnect.InputChannel);
                    }
                }
                for (int index = 0; index < Synthesizers.Count; index++)
                {
                    BaseDspPluginInstance synth = Synthesizers[index];
                    if (synth.SupportAudioProcessing)
                    {
                        BaseAudioBuffer processedOutput = synth.GetProcessedOutput();
                        // Only synths that support audio, return an output and are not idle are
                        // summed, and any of them wakes the channel from idle.
                        if (processedOutput != null && !synth.IsIdle)
                        {
                            m_buffer.Merge(processedOutput);
                            mIdle = false;
                        }
                    }
                }
                if (m_buffer.HasAudio())
                    mIdle = false;
                if (FXEnable && !mIdle)
                {
                    for (int index = 0; index < m_effects.Count; index++)
                    {
                        BaseDspPluginInstance dsp = m_effects[index];
                        if (dsp.SupportAudioProcessing)
                            dsp.Process(m_buffer, m_buffer);
                    }
                    // After the effects, a buffer that fails IsValid is cleared, so that it does
                    // not reach the output.
                    if (!m_buffer.IsValid())
                        m_buffer.Clear();
                    if (m_buffer.HasAudio())
                        mProcessingTimeWidthAudio = 0;
                    else
                    {
                        // Silent block sizes accumulate until they pass two seconds of samples. At
                        // 48000 Hz with 512-sample blocks, the 188th silent block gives 96256 >
                        // 96000, which sets idle and resets the counter.
                        mProcessingTimeWidthAudio += m_buffer.Channels[0].BufferSize;
                        if (mProcessingTimeWidthAudio > SoundEngineContext.SampleRate*2)
                        { mProcessingTimeWidthAudio = 0; mIdle = true; }
                    }
                }
                // The frame count for mixing and recording is the engine's preferred buffer size,
                // not this buffer's own size. The buffer is read as exactly two channels, 0 and 1.
                int preferredBufferSize = SoundEngineContext.SoundEngine.AudioManager.PreferredBufferSize;
                if (Active)
                {
                    data.VisualatorAudio_Length = VisualatorAudioLeft.Length;
                    // The native mixer is used when loaded; otherwise the managed static Process
                    // below gets the same arguments.
                    if (SoundLib.NativeDsp != null)
                    {
                        SoundLib.NativeDsp.MixerChannel_Process(ref data, m_buffer.Channels[0].Samples, m_buffer.Channels[1].Samples, buffer.Channels[0].Samples, buffer.Channels[1].Samples, preferredBufferSize, VisualatorAudioLeft, VisualatorAudioRight);
                    }
                    else
                    {
                        MixerChannel.Process(ref data, m_buffer.Channels[0].Samples, m_buffer.Channels[1].Samples, buffer.Channels[0].Samples, buffer.Channels[1].Samples, preferredBufferSize, VisualatorAudioLeft, VisualatorAudioRight);
                    }
                }
                // Records only while the engine records, plays and is not paused, and only when
                // this channel is marked recordable.
                if (SoundEngineContext.SoundEngine.IsRecording && SoundEngineContext.IsPlaying && !SoundEngineContext.SoundEngine.IsPaused && this.IsRecordable)
                {
                    if (RecordedAudio != null && !RecordedAudio.IsRecording)
                    {
                        // Appends the effected buffer, before volume and pan, at the current end
                        // of RecordedAudio.
                        RecordedAudio.Record(m_buffer.Channels[0], m_buffer.Channels[1], (int)RecordedAudio.Length, 0, preferredBufferSize);
                    }
                }
                HasProcessed = true;
            }
        }

        
        int mProcessingTimeWidthAudio;
        /// <summary>
        /// Resizes every buffer channel and every effect, and then sets the meter stride: a 512
        /// buffer gives 4, so the meter reads indices 0, 4, ..., 508. A buffer under 128 gives 0.
        /// </summary>
        public void ChangeBufferSize(int bufferSize)
        {
            if (m_buffer != null)
            {
                for (int i = 0; i < m_buffer.Channels.Length; i++)
                {
                    m_buffer.Channels[i].SetBufferSize(bufferSize);
                }
                for (int i = 0; i < m_effects.Count; i++)
                {
                    m_effects[i].ChangeBufferSize(bufferSize);
                }
                data.m_offset = bufferSize / (VisualatorAudioLeft.Length);
            }
        }

        /// <summary>
        /// Updates the buffer's sample rate and passes it to every effect.
        /// </summary>
        public void ChangeSampleRate(double sampleRate)
        {
            if (m_buffer != null)
            {
                m_buffer.SampleRate = sampleRate;
                for (int i = 0; i < m_effects.Count; i++)
                {
                    m_effects[i].ChangeSampleRate(sampleRate);
                }
            }
        }

        /// <summary>
        /// The channel buffer does not depend on the input count, so only the effects are told.
        /// </summary>
        public void ChangeInputChannels(int channels)
        {
            for (int i = 0; i < m_effects.Count; i++)
            {
                m_effects[i].ChangeInputChannels(channels);
            }
        }

        public void ChangeOutputChannels(int channels)
        {
            if (m_buffer != null)
            {
                // The buffer is rebuilt by the engine for this channel, and the count is passed
                // only to the effects.
                m_buffer = this.SoundEngineContext.SoundEngine.CreateOutputBuffer(this);
                for (int i = 0; i < m_effects.Count; i++)
                {
                    m_effects[i].ChangeOutputChannels(channels);
                }
            }
        }

        /// <summary>
        /// MIDI events are ignored; a channel has no parameters driven by them.
        /// </summary>
        protected override void OnProcessEvents(System.Collections.Generic.List<SoundEngine3.MIDI.Meta.MidiMessage> midiMessages)
        {
        }

        /// <summary>
        /// Adds this channel's internal buffer, as left by its last Process, into the given buffer.
        /// </summary>
        private void MergeProcessed(BaseAudioBuffer merge)
        {
            if(m_buffer!=null)merge.Merge(m_buffer);
        }

        public double MaxVolume { get { return mVolyme.MaxValue; } }
        public double MinVolume { get { return mVolyme.MinValue; } }
        /// <summary>
        /// Adds the input to the output with a per-sample ramp from the last block's gain and pan
        /// to the current ones. It then samples the meters and stores the current values as "old"
        /// for the next block.
        /// </summary>
        public static void Process(ref MixerChannelProcessData data, double[] inLeft, double[] inRight, double[] outLeft, double[] outRight, int sampleFrame, double[] visual_left, double[] visual_right)
        {
            // A null right input means mono, and only outLeft is written by the mixing loops.
            int srcchannels = inRight == null ? 1 : 2;
            double leftTmp, rightTmp;
            // Gain step per sample: from 0.5 to 1.0 over 512 frames, the step is about 0.000977,
            // so the last sample gets about 0.999 and the next block starts at 1.0.
            double VolyStep = (data.mCurrentVolyme - data.mOldVolyme) / (double)sampleFrame;
            double Volume_Step;
            // Pan values are halved to the -0.5..0.5 scale used in the pan formulas below.
            double PanStep = ((data.mCurrentPan - data.mOldPan) / sampleFrame) / 2;
            double Pan_Delta = 0.0;
            double Pan_Position = (data.Pan) / 2;
            double Pan_Position_Abs = Math.Abs(Pan_Position);
            double Pan_Position1 = 1 - Pan_Position;
            double Pan_Position1_Abs = 1 - Pan_Position_Abs;

            if (!data.Mute)
            {
                // Fast paths: unity gain with centered pan and no change is a plain add. A steady
                // gain with current pan 0 is a scaled add. Everything else takes the ramped path.
                if (data.mCurrentVolyme == 1 && data.mCurrentPan == 0 && data.mCurrentVolyme == data.mOldVolyme && data.mCurrentPan == data.mOldPan)
                {
                    if (srcchannels == 2)
                    {
                        for (int i = sampleFrame - 1; i > -1; i--)
                        {
                            outLeft[i] += inLeft[i];
                            outRight[i] += inRight[i];
                        }
                    }
                    else
                    {
                        for (int i = sampleFrame - 1; i > -1; i--)
                        {
                            outLeft[i] += inLeft[i];
                        }
                    }
                }
                else if (data.mOldVolyme == data.mCurrentVolyme && data.mCurrentPan == 0)
                {
                    if (srcchannels == 2)
                    {
                        for (int i = sampleFrame - 1; i > -1; i--)
                        {
                            outLeft[i] += inLeft[i] * (data.mCurrentVolyme);
                            outRight[i] += inRight[i] * (data.mCurrentVolyme);
                        }
                    }
                    else
                    {
                        for (int i = sampleFrame - 1; i > -1; i--)
                        {
                            outLeft[i] += (inLeft[i]) * (data.mCurrentVolyme);
                        }
                    }
                }
                else
                {
                    if (srcchannels == 2)
                    {
                        for (int i = 0; i < sampleFrame; i++)
                        {
                            // Gain and pan position for sample i along the ramp.
                            Volume_Step = (data.mOldVolyme + VolyStep * i);
                            Pan_Delta = Pan_Position + (PanStep * i);

                            leftTmp = inLeft[i];
                            rightTmp = inRight[i];

                            // Panning right moves left into right. With data.Pan at 1, Pan_Delta
                            // is 0.5, so right becomes half right plus half left and left is
                            // scaled by 0, which silences it.
                            if (Pan_Delta > 0)
                            {
                                rightTmp = rightTmp * Pan_Position1 + (leftTmp * Pan_Delta);
                                leftTmp *= (1 - Pan_Delta * 2);
                            }
                            else if (Pan_Delta < 0)
                            {
                                // Mirror of the right case: with pan -1, left gets half of each
                                // side and right is scaled to 0.
                                leftTmp = (leftTmp) * Pan_Position1_Abs + (rightTmp) * Pan_Position_Abs;
                                rightTmp *= (1 - Pan_Position_Abs * 2);
                            }
                            outLeft[i] += leftTmp * (Volume_Step);
                            outRight[i] += rightTmp * (Volume_Step);
                        }
                    }
                    else
                    {
                        // Mono input gets only the gain ramp; pan is not applied.
                        for (int i = 0; i < sampleFrame; i++)
                        {
                            Volume_Step = (data.mOldVolyme + VolyStep * i);
                            outLeft[i] += (inLeft[i]) * (Volume_Step);
                        }
                    }
                }
            }
            // Runs even when muted. It takes 128 input samples at stride m_offset and applies the
            // current pan and gain, so the meters show the level after the fader.
            for (int i = 0; i < visual_left.Length; i++)
            {
                int index = data.m_offset * i;
                leftTmp = inLeft[index];
                rightTmp = inRight[index];
                if (data.mCurrentPan > 0)
                {
                    rightTmp = rightTmp * Pan_Position1 + (leftTmp * Pan_Delta);
                    leftTmp *= (1 - Pan_Delta * 2);
                }
                else if (data.mCurrentPan < 0)
                {
                    leftTmp = (leftTmp) * Pan_Position1_Abs + (rightTmp) * Pan_Position_Abs;
                    rightTmp *= (1 - Pan_Position_Abs * 2);
                }

                visual_left[i] = leftTmp * (data.mCurrentVolyme);
                visual_right[i] = rightTmp * (data.mCurrentVolyme);
            }
            // The ramp for the next block starts from the values reached here.
            data.mOldVolyme = data.mCurrentVolyme;
            data.mOldPan = data.mCurrentPan;
        }

        /// <summary>
        /// Until this is called, channels that route this one take the MergeProcessed path and
        /// reuse its last buffer.
        /// </summary>
        internal void ResetProcessed()
        {
            this.HasProcessed = false;
        }

        /// <summary>
        /// Links this channel into the target's incoming list and records the target in its own
        /// outgoing list. Only linking a channel to itself and linking it twice are refused.
        /// </summary>
        public void AddOuputTo(MixerChannel mixerChannel)
        {
            if (this == mixerChannel)
                throw new InvalidOperationException("The mixer channels are the same.");
            if (mixerChannel.m_incommingMixerChannels.Contains(this))
                throw new AddedSameInstanceException(this, "Can not connect mixer channel twice to another mixer channel.");
            mixerChannel.m_incommingMixerChannels.Add(this);
            this.m_outgoingMixerChannels.Add(mixerChannel);
        }
        /// <summary>
        /// The link must exist in the target's incoming list; both sides are then removed.
        /// </summary>
        public void RemoveOuputFrom(MixerChannel mixerChannel)
        {
            if (this == mixerChannel)
                throw new InvalidOperationException("The mixer channels are the same.");
            if (!mixerChannel.m_incommingMixerChannels.Contains(this))
                throw new Exception(mixerChannel.Name + " doesnt this mixer channel.");
            mixerChannel.m_incommingMixerChannels.Remove(this);
            this.m_outgoingMixerChannels.Remove(mixerChannel);
        }
        /// <summary>
        /// On a change, the channel leaves the engine's recordable sources if listed there. It is
        /// inserted again only when the new value is true.
        /// </summary>
        public bool IsRecordable {
            get
            {
                return mRecordable;
            }
            
            set
            {
                if (mRecordable != value)
                {
                    if (this.SoundEngineContext.SoundEngine.RecordableSources.Contains(this))
                        this.SoundEngineContext.SoundEngine._RemoveRecordableSource(this);
                    // The assignment both stores the value and serves as the test.
                    if(mRecordable = value)
                        this.SoundEngineContext.SoundEngine._InsertRecordableSource(this);
                    if (OnPropertyChanged != null)
                        OnPropertyChanged();
                }
            }
        }
        private bool mRecordable;
        
        AudioBase mRecordedAudio;
        /// <summary>
        /// Null until assigned, and Process skips recording while it is null.
        /// </summary>
        public AudioBase RecordedAudio
        {
            get { return mRecordedAudio; }
            set { mRecordedAudio = value; }
        }
        public RecordInfo RecordInformation { get; set; }
        /// <summary>
        /// Unlike the setters, which skip a missing handler silently, this logs an error when
        /// nothing is subscribed.
        /// </summary>
        public void RaiseOnPropertyChanged()
        {
            if (OnPropertyChanged != null)
                OnPropertyChanged();
            else
                Log.Error(this, "Event OnPropertyChanged is not connected.");
        }
        
public event Action OnPropertyChanged;
}
}
