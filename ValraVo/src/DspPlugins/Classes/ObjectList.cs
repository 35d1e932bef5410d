/*
 * Array-backed list of object references. It starts with 32 slots and doubles its capacity when
 * Add finds it full. Items are compared with == on object, that is by reference, not with Equals.
 * Removal shifts later slots left so items stay packed from index 0, and mCount tracks how many
 * slots are in use. DspPlugin2 uses it to queue MIDI messages and ongoing samples.
 */
namespace ValraVo.DspPlugins.Classes
{
    using System;
    using System.Collections.Generic;

    public class ObjectList : IList<Object>
    {
        Object[] mInternalList;
        int mCount;

        public ObjectList()
        {
            mInternalList = new Object[32];
            mCount = 0;
        }

        #region IList<object> Members

        /// <summary>
        /// Scans every slot from the end, not just the first mCount, so it returns the highest
        /// matching index. Searching for null can therefore match an unused slot.
        /// </summary>
        public int IndexOf(object item)
        {
            for (int i = mInternalList.Length - 1; i >= 0; i--)
            {
                if (mInternalList[i] == item)
                    return i;
            }
            return -1;
        }

        public void Insert(int index, object item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears slot index, then shifts every later slot one place left across the full capacity.
        /// index is not checked against mCount, and an index past the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void RemoveAt(int index)
        {
            mInternalList[index] = null;
            for (int i = index; i < mInternalList.Length - 1; i++)
            {
                mInternalList[i] = mInternalList[i + 1];
            }
            mCount--;
        }

        /// <summary>
        /// Reads and writes the backing array directly, so any index below the capacity is
        /// accepted, even one past Count.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return mInternalList[index];
            }
            set
            {
                mInternalList[index] = value;
            }
        }

        #endregion

        #region ICollection<object> Members

        public void Add(object item)
        {
            // Growth doubles the capacity: the 33rd Add grows 32 slots to 64 and copies the
            // existing items across.
            if (mCount == mInternalList.Length)
            {
                Object[] newInternal = new Object[mInternalList.Length*2];
                Array.Copy(mInternalList, newInternal, mInternalList.Length);
                mInternalList = newInternal;
            }
            mInternalList[mCount++] = item;
        }

        public void Clear()
        {
            // Nulls every slot, not just the used ones, so no old references stay in the array.
            Array.Clear(mInternalList, 0, mInternalList.Length);
            mCount = 0;
        }

        public bool Contains(object item)
        {
            for (int i = 0; i < mCount; i++)
            {
                if (mInternalList[i] == item)
                    return true;
            }
            return false;
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { return mCount; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// From the first reference match onward, each slot takes its right neighbour's value,
        /// which removes one occurrence. mCount drops by one only when a match was found.
        /// </summary>
        public bool Remove(object item)
        {
            bool removed = false;
            for (int i = 0; i < mInternalList.Length - 1; i++)
            {
                if (mInternalList[i] == item)
                    removed = true;
                if (removed)
                    mInternalList[i] = mInternalList[i + 1];
            }
            if (removed)
                mCount--;
            return removed;
        }

        #endregion

        #region IEnumerable<object> Members

        public IEnumerator<object> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator walks the whole backing array, including the null slots
        /// beyond Count.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mInternalList.GetEnumerator();
        }

        #endregion
    }
}
