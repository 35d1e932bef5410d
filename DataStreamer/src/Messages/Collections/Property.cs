/*
 * Named property whose value is either a string or a 32-bit float. It is serialized as a 2-bit
 * type tag, then the name, then the value. The Value setter chooses the representation and the tag
 * together. Deserialization reads the tag first, so it knows which value type to read.
 */
using DataStreamer.Types;
using System;

namespace DataStreamer.Messages.Collections
{
    public class Property : IBitStreamer
    {
        public static readonly UInt16 ID = Int16.MaxValue - 6;


        /// <summary>
        /// Type tag: 0 for string, 1 for float.
        /// </summary>
        private TypeUInteger2 mValueType;
        private TypeString mName;
        private IBitStreamer mValue;

        public String Name { get { return mName.Text; } }
        public object Value
        {
            // Returns the float when the holder is a TypeFloat32, otherwise the string text.
            get { return mValue is TypeFloat32 ? (object)((TypeFloat32)mValue).Value : ((TypeString)mValue).Text; }
            set
            {
                // A null value matches neither branch and throws NotSupportedException.
                if (value is String)
                {
                    mValueType.Value = 0;
                    FixValueType(typeof(TypeString));
                    ((TypeString)mValue).Text = (String)value;
                }
                else if (IsNumber(value))
                {
                    // Every numeric type is narrowed to float by Convert.ToSingle; for example,
                    // the int 16777217 reads back as 16777216.
                    mValueType.Value = 1;
                    FixValueType(typeof(TypeFloat32));
                    ((TypeFloat32)mValue).Value = Convert.ToSingle(value);
                }else{
                        throw new NotSupportedException();    
                }
            }
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        /// <summary>
        /// Replaces the value holder only when its type differs, so setting a string twice reuses
        /// the same TypeString.
        /// </summary>
        private void FixValueType(Type type)
        {
            if (mValue.GetType() != type)
            {
                mValue = (IBitStreamer)Activator.CreateInstance(type);
            }
        }


        public Property()
        {
            this.mValueType = new TypeUInteger2();
            this.mName = new TypeString();
            this.mValue = new TypeString();
        }
        public Property(string name, object value)
        {
            this.mValueType = new TypeUInteger2();
            this.mName = new TypeString();
            this.mValue = new TypeString();

            this.mName.Text = name;
            this.Value = value;
        }


        public int BitCount
        {
            get { return this.mValueType.BitCount + mName.BitCount + mValue.BitCount; }
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            mValueType.ProcessSerialize(rawData, ref bitOffset);
            mName.ProcessSerialize(rawData, ref bitOffset);
            mValue.ProcessSerialize(rawData, ref bitOffset);
        }
        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            mValueType.ProcessDeserialize(rawData, ref bitOffset);
            // The tag is read before the name because it decides which holder type the value is
            // read into.
            byte type = mValueType.Value;
            if (1 == type)
            {
                mValue = new TypeFloat32();
            }
            mName.ProcessDeserialize(rawData, ref bitOffset);
            mValue.ProcessDeserialize(rawData, ref bitOffset);
        }
    }
}
