using System;

namespace DataStreamer.Types
{
    /// <summary>
    /// A float sent as its 32 IEEE 754 bits.
    /// </summary>
    public class TypeFloat32 : Bitpack
    {
        public new float Value
        {
            get { return BitConverter.ToSingle(BitConverter.GetBytes((UInt32)this.RawValue), 0); }
            set { this.RawValue = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0); }
        }

        public TypeFloat32() : base(32) { }
    }
}
