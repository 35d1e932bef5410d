/*
 * Exposes an enum type as an integer parameter whose RawValue is the position of a member, not its
 * numeric value. The constructor reads the members through reflection, fills parallel arrays and
 * position maps, and sets the range to 0 through count minus 1. The Enum properties translate
 * between members and positions.
 */
using SoundEngine3.AudioContent;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SoundEngine3.DspPlugins.Meta
{
    public class EnumParameter<TEnum> : ParameterProperties, IEnumParameter where TEnum : struct
    {
        uint[] mEnumsInt;
        TEnum[] mEnums;

        /// <summary>
        /// These map position to member and member to position; Add throws on a repeated member, so
        /// two names that share one numeric value fail here.
        /// </summary>
        Dictionary<int, TEnum> mMap = new Dictionary<int, TEnum>();
        Dictionary<TEnum, int> mMapInv = new Dictionary<TEnum, int>();

        public EnumParameter(ParameterizedAudioInstance owner) : base(owner)
        {
            MinValue = double.MaxValue;
            MaxValue = double.MinValue;
            IsInteger = true;
            Array arr = EnumGetValues(typeof(TEnum));
            mEnumsInt = new uint[arr.Length];
            mEnums = new TEnum[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                TEnum value = (TEnum)arr.GetValue(i);
                uint e = (uint)(int)(object)value;

                mEnumsInt[i] = e;
                mEnums[i] = value;
                mMap.Add(i, value);
                mMapInv.Add(value, i);
            }

            // For a three-member enum this gives MinValue 0 and MaxValue 2, and a RawValue of 0
            // selects the first member returned by EnumGetValues.
            MinValue = 0;
            MaxValue = arr.Length - 1;
            RawValue = MinValue;
        }

        static Array EnumGetValues(Type type)
        {

            // The public static fields of an enum type are exactly its named members; each field's
            // value is boxed as the enum type.
            FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
            Array array = Array.CreateInstance(type, fields.Length);
            for (int i = 0; i < fields.Length; i++)
            {
                array.SetValue(Enum.ToObject(type, fields[i].GetValue(null)), i);
            }
            return array;
        }

        public override event Action<ParameterProperties> OnValueChanged;
        public event Action<EnumParameter<TEnum>> OnEnumValueChanged;

        protected override void RaiseOnValueChanged()
        {
            if (OnValueChanged != null) OnValueChanged.Invoke(this);
            if (OnEnumValueChanged != null) OnEnumValueChanged.Invoke(this);
        }

        public string GetValue(int index)
        {
            return ((TEnum)(object)index).ToString();
        }

        public uint[] GetIndices()
        {
            return mEnumsInt;
        }
        

        public override double RawValue
        {
            get { return base.RawValue; }
            set
            {
                base.RawValue = value;
                // Display is updated and events are raised on every assignment, including
                // unchanged values; EnumValue indexes mEnums with the rounded position.
                Display = EnumValue.ToString();
                RaiseOnValueChanged();
            }
        }

        public TEnum EnumValue { get { return mEnums[(int)RawValue]; } set { RawValue = mMapInv[value]; } }
        public TEnum EnumMinValue { get { return mEnums[(int)MinValue]; } set { MinValue = mMapInv[value]; } }
        public TEnum EnumMaxValue { get { return mEnums[(int)MaxValue]; } set { MaxValue = mMapInv[value]; } }
    }
}
