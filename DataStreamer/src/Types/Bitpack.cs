using System;

namespace DataStreamer.Types
{
    /// <summary>
    /// An unsigned value of a fixed number of bits (1 to 64), written most significant bit first
    /// at any bit offset.
    /// </summary>
    public class Bitpack : IBitStreamer
    {
        private readonly int mBits;
        private ulong mRawValue;

        /// <summary>
        /// Gets or sets the value. Throws if it needs more bits than this pack has.
        /// </summary>
        public ulong RawValue
        {
            get { return mRawValue; }
            set
            {
                if (value > MaxRawValue)
                {
                    throw new ArgumentOutOfRangeException("value", value + " does not fit in " + mBits + " bits.");
                }
                mRawValue = value;
            }
        }

        /// <summary>
        /// Gets the largest value that fits in the bits of this pack.
        /// </summary>
        public ulong MaxRawValue
        {
            get { return mBits == 64 ? ulong.MaxValue : (1UL << mBits) - 1; }
        }

        public ulong Value
        {
            get { return RawValue; }
            set { RawValue = value; }
        }

        public int BitCount
        {
            get { return mBits; }
        }

        public Bitpack(int bits)
        {
            mBits = bits;
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            for (int i = mBits - 1; i >= 0; --i, ++bitOffset)
            {
                byte mask = (byte)(0x80 >> (bitOffset & 7));
                if (((mRawValue >> i) & 1) != 0)
                {
                    rawData[bitOffset >> 3] |= mask;
                }
                else
                {
                    rawData[bitOffset >> 3] &= (byte)~mask;
                }
            }
        }

        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            ulong value = 0;
            for (int i = 0; i < mBits; ++i, ++bitOffset)
            {
                value = (value << 1) | (uint)((rawData[bitOffset >> 3] >> (7 - (bitOffset & 7))) & 1);
            }
            mRawValue = value;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return "[" + BitCount + " bits] " + mRawValue;
        }
    }
}
