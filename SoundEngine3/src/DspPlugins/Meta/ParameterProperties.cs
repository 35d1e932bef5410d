using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.Internal;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;

namespace SoundEngine3.DspPlugins.Meta
{
    /// <summary> Simple generic parameter abstract type. </summary>
    public abstract class ParameterProperties : IUniqueIdentity
    {
        /// <summary> Event that is called when the value has changed for this parameter. </summary>
        public abstract event Action<ParameterProperties> OnValueChanged;
        protected abstract void RaiseOnValueChanged();
        
        string mLabel;
        /// <summary> Gets or sets the label of this parameter. </summary>
        public string Label 
        {
            get { return mLabel; }
            set
            {
                if (mLabel != value)
                {
                    mLabel = value;
                    // Label changes notify only while CallEvents is true.
                    if (CallEvents && OnLabelChanged != null)
                        OnLabelChanged(this);
                }
            }
        }

        /// <summary> Event that is called when the label was changed. </summary>
        public event Action<ParameterProperties> OnLabelChanged;
        /// <summary> Occurs when this parameter is going to be disposed. </summary>
        public event EventHandler OnDisposed;

        //Bool8
        BitVector8 mBools;

        /// <summary> Gets or sets if the call the events (e.g. OnValueChanged). Like application startup / loading when events gets ignored. </summary>
        public bool CallEvents { get { return mBools.Value0; } set { mBools.Value0 = value; } }
        /// <summary> Gets or sets if this plugin update the 'UserInfo' string if setting any values to this plugin. Some effects getting altered on 'UserInfo' update, so 
        /// this is designed to bypass instant update. </summary>
        public bool AutoUserInfo { get { return mBools.Value1; } set { mBools.Value1 = value; } }

        /// <summary>
        /// When true, RawValue setters round to the nearest whole number and Display shows the
        /// integer form.
        /// </summary>
        public bool IsInteger { get { return mBools.Value3; } set { mBools.Value3 = value; } }
        bool mRemoved { get { return mBools.Value4; } set { mBools.Value4 = value; } }

        public ParameterizedAudioInstance Owner { get; protected set; }
        

        public ParameterProperties(ParameterizedAudioInstance owner)
        {
            Owner = owner;

            // Default range is 0 to 1; subclasses adjust it after base construction.
            MinValue = 0;
            MaxValue = 1;

            AutoUserInfo = true;
        }

        /// <summary> Sets the owner for this instance. This method should not be called from user plugins. </summary>
        public void SetOwner(ParameterizedAudioInstance newOwner)
        {
            Owner = newOwner;
        }

        /// <summary> Notifies any hooked events and update GUI stuff (e.g. Sliders on editor). </summary>
        public void RaiseOnParameterChanged(int id, float value, string display)
        {
            RawValue = value;
            if (ID != id) throw new SoundEngine3InternalException("Parameter ID did not match with the lookup index while value changed.");
            Display = display;
            RaiseOnValueChanged();
        }

        /// <summary> Gets or sets the number of the category this parameter is belong to. </summary>
        public short Category { get; set; }
        /// <summary> Gets or sets the category name where this parameter is belong to. </summary>
        public string CategoryLabel { get; set; }
        
        public short DisplayIndex { get; set; }
        /// <summary> Gets or sets the flags for this parameter. </summary>
        public ParameterPropertiesFlags Flags { get; set; }
        /// <summary> Gets or sets the large step for minimal or maximal float values. </summary>
        public float LargeStepFloat { get; set; }
        /// <summary> Gets or sets the large step for minimal or maximal int values. </summary>
        public int LargeStepInteger { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        /// <summary> Gets or sets the number of all parameters of in this category. </summary>
        public short ParameterCountInCategory { get; set; }
        /// <summary> Gets or sets the short label. This is useful for small screens (size about 10 pixels).
        /// <para>Currently this label gets ignored. </para></summary>
        public string ShortLabel { get; set; }
        /// <summary> Gets or sets the small step for minimal or maximal float values. </summary>
        public float SmallStepFloat { get; set; }
        /// <summary> Gets or sets the step for minimal or maximal float values. </summary>
        public float StepFloat { get; set; }
        /// <summary> Gets or sets the step for minimal or maximal int values. </summary>
        public int StepInteger { get; set; }

        /// <summary> Gets or sets the raw value for this parameter. The default range is between 0 and 1, depending on the minimal/maximal limit. </summary>
        public virtual double RawValue
        {
            get { return mRawValue; }
            set
            {
                // Records the previous value only when the value actually changes. Rounding
                // applies after the comparison, so 2.4 set over 2 stores 2 but still overwrites
                // PreviousRawValue.
                if (mRawValue != value)
                {
                    PreviousRawValue = mRawValue;
                    if (IsInteger) mRawValue = Math.Round(value);
                    else mRawValue = value;
                }
            }
        }
        double mRawValue;

        public double PreviousRawValue { get; set; }

        /// <summary> Gets or sets the raw object type value for this parameter. This can throw an exeption if it is not supported. </summary>
        public virtual object RawObjectValue
        {
            get;
            set;
        }

        public string FileExtensions { get; set; }

        string mDisplay;

        /// <summary> Gets or sets the display info for this parameter. This is getting updated on the native plugin 'SetParameter_callback'. This value gets ignored if the call events flag is specified. </summary>
        public string Display
        {
            // An explicit Display string overrides the formatted value. Otherwise integers show
            // truncated and non-integers show rounded to 4 decimals, for example 0.123456 becomes
            // "0.1235".
            get
            {
                if (IsInteger)
                {
                    if (mDisplay != null) return mDisplay;
                    return SharpDepend.Utils.Math.ToStringFast((int)RawValue);
                }
                else
                {
                    if (mDisplay != null) return mDisplay;
                    return ToRoundedString(RawValue);
                }
            }
            set { mDisplay = value; }
        }

        static string ToRoundedString(double number)
        {
            return Math.Round(number, 4).ToString();
        }

        /// <summary> Gets or set the index of this paramater in the lookup table. </summary>
        public int ID { get; private set; }
        public void SetId(int newIndex) { ID = newIndex; }

        public override string ToString()
        {
            // Truncates to two decimals, for example 0.4567 shows as 0.45.
            return Owner.GetType().Name + " - " + Label + ": " + (int)(RawValue * 100d) / 100d;
        }

        /// <summary>
        /// Removal may happen only once until Reused clears the flag. A repeated call throws.
        /// </summary>
        internal void Removed()
        {
            if (mRemoved) throw new Exception("Parameter '" + ToString() + "' already removed.");
            mRemoved = true;
            OnDisposed?.Invoke(this, EventArgs.Empty);
        }
        public void Reused() { mRemoved = false; }

        public void ChangedByUser(bool state) { if (Owner != null) Owner.ChangedByUser = state; }

        HashSet<Event> mAutomatedEvents = new HashSet<Event>();
        public bool IsAutomated { get { return mAutomatedEvents.Count > 0; } }
        /// <summary>
        /// Each automation event may be registered once; duplicates and unknown removals throw.
        /// </summary>
        internal void AddAutomationEvent(Event @event) { if (!mAutomatedEvents.Add(@event)) throw new Exception("Event is already added for this parameter."); }
        internal void RemoveAutomationEvent(Event @event) { if (!mAutomatedEvents.Remove(@event)) throw new Exception("Event is not added for this parameter, can not remove."); }
    }
}
