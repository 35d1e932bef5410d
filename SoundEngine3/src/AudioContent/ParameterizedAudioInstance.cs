/*
 * Base for audio objects with parameters. It keeps an ordered list of parameters whose IDs come
 * from a UniqueIdentityManager, which may be shared with the caller. Each parameter's value-change
 * event is forwarded to OnParameterChanged, and to the context's last-changed parameter and user
 * info when ChangedByUser is set. It also counts note-on and note-off signals and passes MIDI
 * events to the subclass through OnProcessEvents.
 */
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SoundEngine3.AudioContent {
public abstract class ParameterizedAudioInstance : UniqueIdentityInternalManager {
        /// <summary>
        /// List of all parameters.
        /// </summary>
        List<ParameterProperties> mParameters;

        ReadOnlyCollection<ParameterProperties> mParametersReadOnly;
        UniqueIdentityManager<ParameterProperties> mUniqueParameters;
        /// <summary>
        /// Packs two flags: Value0 backs ChangedByUser and Value1 backs Enable.
        /// </summary>
        BitVector8 mBools;
        /// <summary>
        /// Incremented on note-on and decremented on note-off; in the default unchecked context an
        /// extra off at 0 wraps to 65535. TotalNoteOns only ever increases.
        /// </summary>
        public ushort SignaledNotes { get; private set; }
        public uint TotalNoteOns { get; private set; }
        public bool ChangedByUser { get { return mBools.Value0; } set { mBools.Value0 = value; } }
        public bool Enable { 
            get { return mBools.Value1; } 
            // OnEnabledChanged fires only on a real change. The constructor's Enable = true calls
            // it from the base constructor, before any derived constructor body runs.
            set {
                if (mBools.Value1 != value)
                {
                    mBools.Value1 = value;
                    OnEnabledChanged(value);
                }
            } 
        }
        protected UniqueIdentityManager<ParameterProperties> UniqueParameters { get { return mUniqueParameters; } }
       
        protected virtual void OnEnabledChanged(bool enable)
        {
            
        }

        public ReadOnlyCollection<ParameterProperties> Parameters { get { return mParametersReadOnly; } }
        internal void SignalNoteOn()
        {
            SignaledNotes++;
            TotalNoteOns++;
        }
        internal void SignalNoteOff()
        {
            SignaledNotes--;
        }
        public event Action<ParameterProperties> OnParameterChanged;
        public event Action OnParameterCountChanged;
        /// <summary>
        /// Create new instance.
        /// </summary>
        public ParameterizedAudioInstance(SoundEngineContext soundEngine)
            : this(soundEngine, new UniqueIdentityManager<ParameterProperties>())
        {
        }
        /// <summary>
        /// A null identity manager is replaced by a new one; the read-only view wraps the live
        /// list, so later adds and removes show through it.
        /// </summary>
        public ParameterizedAudioInstance(SoundEngineContext soundEngine, UniqueIdentityManager<ParameterProperties> parameterIdentityManager)
            : base(soundEngine)
        {
            mParameters = new List<ParameterProperties>(0);
            mParametersReadOnly = new ReadOnlyCollection<ParameterProperties>((IList<ParameterProperties>)mParameters);
            mUniqueParameters = parameterIdentityManager ?? new UniqueIdentityManager<ParameterProperties>();
            Enable = true;
        }

        protected void RaiseError(string message, string title)
        {
            SoundEngineContext.RaiseError(this, message, title);
        }

        /// <summary>
        /// The parameter gets a new ID, is appended and subscribed, and has PreviousRawValue synced
        /// to its current value before OnParameterCountChanged fires.
        /// </summary>
        protected void AddParameter(ParameterProperties parameter)
        {
            if (mParameters.Contains(parameter))
                throw new Exception(string.Format("Parameter '{0}' already exist.", parameter.ID));

            mUniqueParameters.GetNewIdentity(parameter);
            mParameters.Add(parameter);
            parameter.OnValueChanged += ChangedParameter;
            parameter.PreviousRawValue = parameter.RawValue;
            if (OnParameterCountChanged != null)
                OnParameterCountChanged();
        }

        /// <summary>
        /// Reverse of AddParameter: releases the ID and unsubscribes before calling
        /// parameter.Removed().
        /// </summary>
        protected void RemoveParameter(ParameterProperties parameter)
        {
            if (!mParameters.Contains(parameter))
                throw new Exception(string.Format("Parameter '{0}' do not exist.", parameter.ID));

            mUniqueParameters.ReleaseIdentity(parameter);
            mParameters.Remove(parameter);
            parameter.OnValueChanged -= ChangedParameter;
            parameter.Removed();
            if (OnParameterCountChanged != null)
                OnParameterCountChanged();
        }

        /// <summary>
        /// Registers the parameter under a given ID in the identity manager; the parameter list is
        /// not changed.
        /// </summary>
        public void ChangeParameterId(ParameterProperties parameter, int newId)
        {
            mUniqueParameters.AddExistedIndentity(newId, parameter);
        }

        /// <summary>
        /// The context's last changed parameter and user info are updated only for user changes and
        /// only when AutoUserInfo is set, but OnParameterChanged is raised for every change.
        /// </summary>
        private void ChangedParameter(ParameterProperties parameter)
		{
            if (ChangedByUser)
            {
                SoundEngineContext.LastChangedParameter = parameter;
                if (parameter.AutoUserInfo)
                    SoundEngineContext.WriteUserInfo(parameter.ToString());
            }
            if (OnParameterChanged != null)
                OnParameterChanged(parameter);
        }

        /// <summary>
        /// Returns the first exact, case-sensitive label match, or null when none matches.
        /// </summary>
        public ParameterProperties FindParameter(string byLabel)
        {
            for (int i = 0; i < mParameters.Count; i++)
            {
                if (mParameters[i].Label.Equals(byLabel))
                    return mParameters[i];
            }
            return null;
        }

        public ParameterProperties FindParameter(int byID)
        {
            return mUniqueParameters.Find(byID);
        }

        /// <summary>
        /// Process MIDI events.
        /// </summary>
        /// <param name="midiMessages">MIDI events to process.</param>
        public virtual void ProcessEvents(List<MidiMessage> midiMessages)
        {
            this.OnProcessEvents(midiMessages);
        }
        protected abstract void OnProcessEvents(List<MidiMessage> midiMessages);
        /// <summary>
        /// Reserved for the future. No output events are produced yet.
        /// </summary>
        public virtual void ProcessOutputEvents(List<MidiMessage> outputEvents, out int port)
        {
            port = -1;
        }

        /// <summary>
        /// Gives the runtime type name, such as "MixerChannel" for a channel.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }
}
}
