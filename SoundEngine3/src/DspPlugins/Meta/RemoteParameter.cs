/*
 * Parameter that keeps its value in the base class and raises OnValueChanged on every assignment,
 * even an unchanged one, after the base class has rounded integer values.
 */
using SoundEngine3.AudioContent;
using System;

namespace SoundEngine3.DspPlugins.Meta
{
    public sealed class RemoteParameter : ParameterProperties
    {
        public RemoteParameter(ParameterizedAudioInstance owner) : base(owner)
        {
        }

        public override event Action<ParameterProperties> OnValueChanged;

        protected override void RaiseOnValueChanged() { if (OnValueChanged != null) OnValueChanged.Invoke(this); }

        public override double RawValue
        {
            get { return base.RawValue; }
            set { base.RawValue = value; RaiseOnValueChanged(); }
        }
    }
}
