/*
 * A List that streams itself as a 32-bit item count followed by each item's own bits. T needs a
 * parameterless constructor, so reading can create each item before it deserializes itself.
 */
using System.Collections.Generic;

namespace DataStreamer.Types
{
    /// <summary>
    /// A list of streamable items: the count as 32 bits, then each item.
    /// </summary>
    public class TypeList<T> : List<T>, IBitStreamer where T : IBitStreamer, new()
    {
        private TypeUInteger32 mCount = new TypeUInteger32();

        public int BitCount
        {
            get
            {
                int bits = mCount.BitCount;
                foreach (T item in this)
                {
                    bits += item.BitCount;
                }
                return bits;
            }
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            // The count comes from the list at the time of writing, so it always matches the items
            // written.
            mCount.Value = (uint)this.Count;
            mCount.ProcessSerialize(rawData, ref bitOffset);
            foreach (T item in this)
            {
                item.ProcessSerialize(rawData, ref bitOffset);
            }
        }

        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            // Cleared first, so a reused list holds only the items that were just read.
            this.Clear();
            mCount.ProcessDeserialize(rawData, ref bitOffset);
            // The count is not checked against the data; items that run past the end throw
            // IndexOutOfRangeException from Bitpack.
            for (uint i = 0; i < mCount.Value; ++i)
            {
                T item = new T();
                item.ProcessDeserialize(rawData, ref bitOffset);
                this.Add(item);
            }
        }
    }
}
