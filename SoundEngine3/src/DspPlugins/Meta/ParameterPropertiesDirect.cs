/*
 * Parameter whose value can live outside it. When DirectGet or DirectSet handlers are attached,
 * reads and writes go to them instead of the local field. The object value is delegated entirely
 * to DirectGetObject and DirectSetObject.
 */
using SoundEngine3.AudioContent;
using System;

namespace SoundEngine3.DspPlugins.Meta
{
    public class ParameterPropertiesDirect : ParameterProperties
    {
        public ParameterPropertiesDirect(ParameterizedAudioInstance dspPlugin) : base(dspPlugin)
        {
        }

        public event ParameterGetDirectValue<double> DirectGet;
        public event ParameterSetDirectValue<double> DirectSet;

        public event ParameterGetDirectValue<object> DirectGetObject;
        public event ParameterSetDirectValue<object> DirectSetObject;

        public override event Action<ParameterProperties> OnValueChanged;

        protected override void RaiseOnValueChanged() { OnValueChanged?.Invoke(this); }

        double mValue;
        public override double RawValue
        {
            get 
            {
                if (DirectGet == null) return mValue;
                return DirectGet();
            }
            set
            {
                // The value is clamped to the range before it is stored; for example, with the
                // default 0 to 1 range, 1.5 becomes 1 and -0.2 becomes 0.
                if (value < MinValue) value = MinValue;
                else if (value > MaxValue) value = MaxValue;
                // With a DirectSet handler attached, the local field is not written, so reads
                // depend on DirectGet; every set raises OnValueChanged, even when the value is
                // unchanged.
                if (DirectSet == null) mValue = value;
                RaiseDirectSet(value);
                if (OnValueChanged != null) OnValueChanged.Invoke(this); 
            }
        }

        protected void RaiseDirectSet(double value) { if (DirectSet != null) DirectSet.Invoke(value); }

        public override object RawObjectValue
        {
            get
            {
                return DirectGetObject();
            }
            set
            {
                DirectSetObject(value);
                if (OnValueChanged != null) OnValueChanged.Invoke(this);
            }
        }
    }
}
