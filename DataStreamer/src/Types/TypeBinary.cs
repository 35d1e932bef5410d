/*
 * Streams a byte array as a 32-bit length followed by one 8-bit field per byte. The length is
 * written from the array itself, so it always matches the data. When reading, the length is first
 * checked against the bits that remain in the buffer.
 */
namespace DataStreamer.Types
{
    /// <summary>
    /// A byte array: its length as 32 bits, then its bytes.
    /// </summary>
    public class TypeBinary : IBitStreamer
    {
        private TypeUInteger32 mLength;
        private byte[] mData;

        public byte[] Data
        {
            get { return mData; }
            set { mData = value; }
        }

        public int BitCount
        {
            get { return mLength.BitCount + mData.Length * 8; }
        }

        public TypeBinary()
        {
            mLength = new TypeUInteger32();
            mData = new byte[0];
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            // Set here, just before writing, so a Data replaced after construction is still
            // counted right.
            mLength.Value = (uint)mData.Length;
            mLength.ProcessSerialize(rawData, ref bitOffset);

            TypeUInteger8 b = new TypeUInteger8();
            foreach (byte m in mData)
            {
                b.Value = m;
                b.ProcessSerialize(rawData, ref bitOffset);
            }
        }

        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            mLength.ProcessDeserialize(rawData, ref bitOffset);
            // Done in long, so a length near uint.MaxValue cannot overflow. Example: 10 bytes of
            // data with the offset at bit 56 leaves 24 bits, so a length of 4 (32 bits) throws
            // here before any array is allocated.
            if (mLength.Value * 8L > rawData.Length * 8L - bitOffset)
            {
                throw new System.IndexOutOfRangeException("Binary is longer than the data.");
            }

            mData = new byte[mLength.Value];
            TypeUInteger8 b = new TypeUInteger8();
            for (int i = 0; i < mData.Length; ++i)
            {
                b.ProcessDeserialize(rawData, ref bitOffset);
                mData[i] = b.Value;
            }
        }
    }
}
