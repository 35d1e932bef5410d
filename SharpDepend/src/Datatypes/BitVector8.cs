using System;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// Implements eight one-bit values ( Boolean ).
    /// </summary>
    /// <remarks>
    /// <para>
    /// Instead of declaring eight individual Boolean variables, you can declare one BitVector8 .
    /// Each individual bit is identified by one of the MASK constants.
    /// </para>
    /// <para>
    /// <see cref="BitVector8"/> is a 8bit variable.
    /// </para>
    /// </remarks>
    public struct BitVector8
    {
        /// <summary>
        /// Creates a new instance of the BitVector8 sctruct. 
        /// </summary>
        /// <param name="allVallue">The value that all bits are set to.</param>
        public BitVector8(bool allVallue)
        {
            // True sets all eight bits to 0xFF, so IsAllTrue holds at once. False leaves every bit
            // clear, the same as default(BitVector8).
            if (allVallue)
                mValue = 0xFF;
            else
                mValue = 0;
            
        }

        /// <summary>
        /// The only storage. Bit n holds flag Value n, so MASK3 (8) is Value3.
        /// </summary>
        byte mValue;

        /// <summary>
        /// Each mask has exactly one bit set, equal to 1 shifted left by its index. GetValue
        /// compares against the whole mask, so a multi-bit mask would read true only when all of
        /// its bits are set.
        /// </summary>
        public const byte MASK0 = 1;
        public const byte MASK1 = 2;
        public const byte MASK2 = 4;
        public const byte MASK3 = 8;
        public const byte MASK4 = 16;
        public const byte MASK5 = 32;
        public const byte MASK6 = 64;
        public const byte MASK7 = 128;

        /// <summary>
        /// Returns true if the 8-bit value represented by this BitVector8 is not zero; otherwise false.
        /// </summary>
        public bool HasAnyValue
        {
            get
            {
                // True as soon as any one of the eight flags is set.
                return mValue > 0;
            }
        }

        public bool IsAllTrue
        {
            get
            {
                // 0xFF means all eight flags are set. Any clear bit makes this false.
                return mValue == 0xFF;
            }
        }

        #region Value 0-7 managment

        /// <summary>
        /// Is true corresponding to the value of 1
        /// </summary>
        public bool Value0
        {
            get { return GetValue(MASK0); }
            set { SetValue(value, MASK0); }
        }

        /// <summary>
        /// Is true corresponding to the value of 2
        /// </summary>
        public bool Value1
        {
            get { return GetValue(MASK1); }
            set { SetValue(value, MASK1); }
        }

        /// <summary>
        /// Is true corresponding to the value of 4
        /// </summary>
        public bool Value2
        {
            get { return GetValue(MASK2); }
            set { SetValue(value, MASK2); }
        }

        /// <summary>
        /// Is true corresponding to the value of 8
        /// </summary>
        public bool Value3
        {
            get { return GetValue(MASK3); }
            set { SetValue(value, MASK3); }
        }

        /// <summary>
        /// Is true corresponding to the value of 16
        /// </summary>
        public bool Value4
        {
            get { return GetValue(MASK4); }
            set { SetValue(value, MASK4); }
        }

        /// <summary>
        /// Is true corresponding to the value of 32
        /// </summary>
        public bool Value5
        {
            get { return GetValue(MASK5); }
            set { SetValue(value, MASK5); }
        }

        /// <summary>
        /// Is true corresponding to the value of 64
        /// </summary>
        public bool Value6
        {
            get { return GetValue(MASK6); }
            set { SetValue(value, MASK6); }
        }

        /// <summary>
        /// Is true corresponding to the value of 128
        /// </summary>
        public bool Value7
        {
            get { return GetValue(MASK7); }
            set { SetValue(value, MASK7); }
        }

        #endregion Value 0-7 managment

        #region Get/Set value

        /// <summary>
        /// Reads the bit at the specified position.
        /// </summary>
        /// <param name="mask">The position of the bit to read.</param>
        /// <returns>The value of the flag at the position specified.</returns>
        bool GetValue(byte mask)
        {
            return ((mValue & mask) == mask);
        }

        /// <summary>
        /// Writes the bit at the specified position.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="mask">The position of the bit to write.</param>
        void SetValue(bool value, byte mask)
        {
            // Setting ORs the bit in. Clearing ANDs with the inverted mask, e.g. mask 4 gives
            // 0xFB, which leaves the other seven bits unchanged. The byte cast is needed because ~
            // on a byte yields an int.
            if (value)
                mValue |= mask;
            else
                mValue &= (byte)(~mask);
        }

        #endregion Get/Set value
    }
}
