using System;

namespace DataStreamer.Types
{
    /// <summary>
    /// An enum value sent as 32 bits.
    /// </summary>
    public class TypeEnum<T> : Bitpack where T : struct
    {
        public new T Value
        {
            get { return (T)Enum.ToObject(typeof(T), (Int32)(UInt32)this.RawValue); }
            set { this.RawValue = (UInt32)Convert.ToInt64(value); }
        }

        public TypeEnum() : base(32) { }
    }
}
