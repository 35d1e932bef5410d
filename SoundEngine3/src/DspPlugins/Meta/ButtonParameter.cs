/*
 * Two-state parameter stored as a RawValue of 0 or 1. ButtonValue maps any nonzero raw value to
 * true. Each actual change raises both the generic OnValueChanged event and OnButtonValueChanged
 * with the new bool.
 */
using SoundEngine3.AudioContent;
using System;

namespace SoundEngine3.DspPlugins.Meta
{
    public class ButtonParameter : ParameterProperties
    {
        public Action<bool> OnButtonValueChanged;

        public ButtonParameter(ParameterizedAudioInstance owner, bool startState) : base(owner)
        {
            if (startState) RawValue = 1;
        }

        public override event Action<ParameterProperties> OnValueChanged;

        protected override void RaiseOnValueChanged()
        {
            if (OnValueChanged != null) OnValueChanged.Invoke(this);
            if (OnButtonValueChanged != null) OnButtonValueChanged.Invoke(ButtonValue);
        }

        public override double RawValue
        {
            get { return base.RawValue; }
            set
            {
                // Comparing before assigning means that setting the current state again, for
                // example ButtonValue = true twice, raises the events only once.
                if (base.RawValue != value)
                {
                    base.RawValue = value;
                    RaiseOnValueChanged();
                }
            }
        }

        public bool ButtonValue
        {
            get { return RawValue != 0; }
            set { RawValue = value ? 1 : 0; }
        }

        public bool Toggle { get; set; }

        public string ButtonText { get; set; }
    }
}
