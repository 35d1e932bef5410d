/*
 * Parameter backed by a native parameter handle. Reads always call the get callback with the
 * handle and ID. Writes update the base field and, while CallEvents is on, call the set callback;
 * the constructor turns CallEvents on.
 */
using SoundEngine3.AudioContent;
using System;

namespace SoundEngine3.DspPlugins.Meta
{
    /// <summary> Represents a specified parameter that stored value in a native code. </summary>
    public sealed class ParameterPropertiesMapper<TNativeParameter> : ParameterProperties
    {
        TNativeParameter mNativeParameter;
        ParameterGetValue<TNativeParameter> mOnGetValue;
        ParameterSetValue<TNativeParameter> mOnSetValue;

        public ParameterPropertiesMapper(ParameterizedAudioInstance owner, TNativeParameter nativeParameter, ParameterGetValue<TNativeParameter> onGetValue, ParameterSetValue<TNativeParameter> onSetValue) : base(owner)
        {
            CallEvents = true;
            mNativeParameter = nativeParameter;
            mOnGetValue = onGetValue;
            mOnSetValue = onSetValue;
        }

        public override event Action<ParameterProperties> OnValueChanged;

        public override double RawValue
        {
            get { return mOnGetValue(mNativeParameter, ID); }
            set
            {
                // The change test compares against the last value written through this setter, not
                // the native value that the getter returns; the base setter also records
                // PreviousRawValue and rounds when IsInteger is set.
                if (base.RawValue != value)
                {
                    base.RawValue = value;
                    if (CallEvents) mOnSetValue(mNativeParameter, this, ID, value);
                    if (OnValueChanged != null) OnValueChanged.Invoke(this);
                }
            }
        }

        protected override void RaiseOnValueChanged()
        {
            if (OnValueChanged != null) OnValueChanged.Invoke(this);
        }
    }
}
