/*
 * Packs an int into three bytes and reads it back, keeping only the low 24 bits.
 */
namespace SoundEngine3.AudioFile
{
    public struct Int24
    {
        private byte _b0;
        private byte _b1;
        private byte _b2;

        public static Int24 MaxValue = (Int24)16581375;
        public static Int24 MinValue = (Int24)0;

        public Int24(int value)
        {
            // Bits above 23 are dropped, so -1 is stored as FF FF FF.
            _b0 = (byte)(value & 0x000000FF);
            _b1 = (byte)((value & 0x0000FF00) >> 8);
            _b2 = (byte)((value & 0x00FF0000) >> 16);
        }

        public Int24(Int24 value)
            : this(value.Value)
        {
        }

        public static implicit operator Int24(int value)
        {
            return new Int24(value);
        }

        public static implicit operator int(Int24 value)
        {
            return value.Value;
        }

        public int Value
        {
            get
            {
                // There is no sign extension: Value always lies between 0 and 16777215 and -1
                // reads back as 16777215, though the three bytes still match the 24-bit two's
                // complement.
                return (_b0 | (_b1 << 8) | (_b2 << 16));
            }
        }


        public static Int24 operator +(Int24 a, Int24 b)
        {
            // The sums and products are worked out as int and then wrap to the low 24 bits, so
            // 16777215 + 1 gives 0.
            return new Int24( a.Value + b.Value);
        }

        public static Int24 operator -(Int24 a, Int24 b)
        {
            return new Int24( a.Value - b.Value);
        }

        public static Int24 operator *(Int24 a, Int24 b)
        {
            return new Int24(  a.Value * b.Value);
        }

        public static Int24 operator /(Int24 a, Int24 b)
        {
            return new Int24( a.Value / b.Value);
        }
    }
}
