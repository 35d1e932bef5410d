/*
 * Keeps a list in a plain array that grows on demand and never shrinks, plus a count of used
 * slots; every method reads and writes that array and count directly, with no locking. A nullValue
 * chosen by the caller is written into slots that removals and full clears vacate, and the indexer
 * setter stores it in place of null. Enumeration, Sort, CopyTo and the range methods look only at
 * the first Count slots, while the indexer and ToArray expose the whole backing array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SharpDepend.Classes.Collections
{
    public class LowAccurateThreadSafeList<T> : IList<T>
    {
        /// <summary>
        /// Enumerator value type that captures the array reference and the count when GetEnumerator
        /// is called. Items added afterwards are not visited, and a later growth swaps in a new
        /// array, so the enumerator keeps reading the old one.
        /// </summary>
        struct MyStruct : IEnumerator<T>
        {
            private T[] m_items;
            private int m_length;
            private int m_current;

            public MyStruct(T[] items, int length)
            {
                this.m_items = items;
                this.m_length = length;
                this.m_current = -1;
            }

            #region IEnumerator<T> Members

            public T Current
            {
                get { return this.m_items[this.m_current]; }
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // Advances first and then tests, so with a captured length of 3 the positions 0, 1
                // and 2 return true and 3 returns false.
                this.m_current++;
                if (this.m_current >= m_length) return false;
                return true;
            }

            public void Reset()
            {
                this.m_current = -1;
            }

            #endregion
        }

        /// <summary>
        /// Its Length is the capacity; only the first mInternalListLength slots hold list items.
        /// </summary>
        private T[] mInternalList;
        private int mInternalListLength;
        private T mNullValue;

        public LowAccurateThreadSafeList(int capacity, T nullValue)
        {
            this.mInternalList = new T[capacity];
            this.mInternalListLength = 0;
            this.mNullValue = nullValue;
        }

        /// <summary>
        /// Sorts the items up to Count; slots past Count are left in place.
        /// </summary>
        public void Sort()
        {
            Array.Sort<T>(this.mInternalList, 0, this.mInternalListLength);
        }

        #region IList<T> Members

        public T this[int index]
        {
            get
            {
                // Bounds come from the backing array, not Count, so an index between Count and the
                // capacity returns whatever that slot holds.
                return this.mInternalList[index];
            }
            set
            {
                // Null is replaced with the constructor's nullValue, and the count is not changed,
                // so this only overwrites an existing slot.
                this.mInternalList[index] = value == null ? this.mNullValue : value;
            }
        }

        #endregion

        #region ICollection<T> Members

        public int Count
        {
            get { return this.mInternalListLength; }
        }


        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            int newsize = mInternalListLength + 1;
            EnsureCapacity(newsize);
            this.mInternalList[this.mInternalListLength] = item;
            this.mInternalListLength = newsize;
        }

        public void AddRange(LowAccurateThreadSafeList<T> items)
        {
            // Passes the other list's backing array with its count, so only its used slots are
            // copied, not its spare capacity.
            AddRange(items.mInternalList, items.mInternalListLength);
        }

        public void AddRange(IList<T> items)
        {
            // Goes through Add for each element, so capacity may be checked and grown once per
            // item.
            for (int i = 0; i < items.Count; i++)
            {
                Add(items[i]);
            }
        }

        public void AddRange(T[] items)
        {
            int newsize = mInternalListLength + items.Length;
            EnsureCapacity(newsize);
            Array.Copy(items, 0, mInternalList, this.mInternalListLength, items.Length);
            this.mInternalListLength = newsize;
        }

        public void AddRange(T[] items, int length)
        {
            int newsize = mInternalListLength + length;
            EnsureCapacity(newsize);
            Array.Copy(items, 0, mInternalList, this.mInternalListLength, length);
            this.mInternalListLength = newsize;
        }

        private void EnsureCapacity(int totalLength)
        {
            // Example: capacity 4 holding 4 items, Add asks for 5, so a 10-slot array is allocated
            // and the 4 old slots are copied into it; a capacity of 0 grows to 2 on the first Add.
            if (totalLength > mInternalList.Length)
            {
                T[] newlist = this.mInternalList;
                this.mInternalList = new T[totalLength * 2];
                Array.Copy(newlist, 0, this.mInternalList, 0, newlist.Length);
            }
        }

        public void Clear()
        {
            this.Clear(false);
        }

        public void Clear(bool fastClear)
        {
            this.mInternalListLength = 0;
            // A fast clear only resets the count, so old items stay in the array and can still be
            // read through the indexer and ToArray. A full clear writes nullValue into every slot,
            // including those past the old count.
            if (!fastClear)
            {
                int index = this.mInternalList.Length - 1;
                while (index >= 0)
                {
                    this.mInternalList[index] = this.mNullValue;
                    index--;
                }
            }
        }

        public bool Contains(T item)
        {
            int num;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            if (item == null)
            {
                for (num = 0; num < this.mInternalListLength; num++)
                {
                    if (this.mInternalList[num] == null)
                    {
                        return true;
                    }
                }
                return false;
            }
            for (num = 0; num < this.mInternalListLength; num++)
            {
                if (comparer.Equals(this.mInternalList[num], item))
                {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Array.Copy(this.mInternalList, 0, array, arrayIndex, this.mInternalListLength);
        }

        #endregion

        #region IList<T> Members

        public int IndexOf(T item)
        {
            for (int i = 0; i < this.mInternalListLength; i++)
			{
                // Compares with the default equality comparer, so a null stored item is handled.
                if (EqualityComparer<T>.Default.Equals(this.mInternalList[i], item))
                {
                    return i;
                }
			}
            return -1;
        }

        public int LastIndexOf(T item)
        {
            for (int i = this.mInternalListLength - 1; i >= 0; i--)
            {
                if (EqualityComparer<T>.Default.Equals(this.mInternalList[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            if (this.mInternalListLength == this.mInternalList.Length)
            {
                this.EnsureCapacity(this.mInternalListLength + 1);
            }
            if (index < this.mInternalListLength)
            {
                // Shifts the tail right by one to open the slot. For a, b, c and Insert(1, x), b
                // and c move to slots 2 and 3 and x goes into slot 1, giving a, x, b, c.
                Array.Copy(this.mInternalList, index, this.mInternalList, index + 1, this.mInternalListLength - index);
            }
            this.mInternalList[index] = item;
            this.mInternalListLength++;
        }

        #endregion

        #region ICollection<T> Members

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            int length = this.mInternalListLength;
            this.mInternalListLength--;
            // Moves each following item one step left and writes nullValue into the slot it came
            // from. The second bound stops at the last array slot so the copy never reads past the
            // array. For a, b, c with spare capacity, RemoveAt(0) leaves b, c, nullValue.
            for (int i = index; i < length && i + 1 < this.mInternalList.Length; i++)
            {
                this.mInternalList[i] = this.mInternalList[i + 1];
                this.mInternalList[i + 1] = mNullValue;
            }
        }

        #endregion

        #region IEnumerable<T> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new MyStruct(mInternalList, mInternalListLength);
        }

        #endregion

        public void ResetLength(int length)
        {
            // The array is replaced only when it is too small, and then it gets exactly length
            // slots. The full Clear fills every slot with nullValue, so the list reports length
            // items that all read as nullValue.
            if (length > mInternalList.Length) mInternalList = new T[length];
            Clear();
            mInternalListLength = length;
        }

        public T[] ToArray()
        {
            // Returns the backing array itself, not a copy, so its Length is the capacity and
            // writing to it changes the list.
            return mInternalList;
        }

        public void RemoveRange(int offset, int length)
        {
            if (mInternalListLength - length < 0) throw new IndexOutOfRangeException();

            int listLength1 = this.mInternalListLength;
            this.mInternalListLength -= length;
            int listLength2 = listLength1 - length;
            // Each item after the removed range moves left by length, and its old slot gets
            // nullValue. For a, b, c, d, e, RemoveRange(1, 2) moves d to slot 1 and e to slot 2,
            // leaving a, d, e and clearing slots 3 and 4.
            for (int index = offset; index < listLength2; ++index)
            {
                this.mInternalList[index] = this.mInternalList[index + length];
                this.mInternalList[index + length] = mNullValue;
            }
        }
    }
}
