/*
 * Parameter with the base class's plain value storage; it adds only an OnValueChanged event,
 * raised through RaiseOnValueChanged, for example from RaiseOnParameterChanged.
 */
using SoundEngine3.AudioContent;
using System;

namespace SoundEngine3.DspPlugins.Meta
{
    public class SimpleParameter : ParameterProperties
    {
        public SimpleParameter(ParameterizedAudioInstance owner) : base(owner)
        {
        }

        public override event Action<ParameterProperties> OnValueChanged;

        protected override void RaiseOnValueChanged()
        {
            if (OnValueChanged != null) OnValueChanged.Invoke(this);
        }
    }
}
