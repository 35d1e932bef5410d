/*
 * Keeps struct elements in a public backing array that is usually longer than the count in use:
 * only the first Count slots are list items. Adding grows the array and removing shifts later
 * items down, while Clear and the length setters change only the count, so old values stay in the
 * array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// A faster implementation of Generic List.
    /// </summary>
    /// <typeparam name="T">Element must be struct</typeparam>
    public sealed class FastStructList<T> : IList<T> where T : struct
    {
        public T[] mInternalList;
        int mInternalListLength;

        public FastStructList()
            : this(1024)
        {
        }

        public FastStructList(int capacity)
        {
            mInternalList = new T[capacity];
        }

        /// <summary>
        /// Indexes the backing array directly, so the only bound is the array length, not Count.
        /// </summary>
        public T this[int index]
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

        public int Count
        {
            get { return mInternalListLength; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// When full, allocates twice the needed length and copies the old array, e.g. adding to a
        /// full 1024-slot list makes a 2050-slot array.
        /// </summary>
        public void Add(T item)
        {
            int nl = mInternalListLength + 1;
            if (nl > mInternalList.Length)
            {
                T[] l_ = mInternalList;
                mInternalList = new T[nl * 2];
                Array.Copy(l_, 0, mInternalList, 0, l_.Length);
            }
            mInternalList[mInternalListLength] = item;
            mInternalListLength = nl;
        }

        /// <summary>
        /// Adds a range of items to the list.
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(FastStructList<T> items)
        {
            // Copies only the first Count items of the other list, not its spare slots.
            AddRange(items.mInternalList, items.mInternalListLength);
        }

        public void AddRange(T[] items)
        {
            int nl = mInternalListLength + items.Length;
            if (nl > mInternalList.Length)
            {
                T[] l_ = mInternalList;
                mInternalList = new T[nl * 2];
                Array.Copy(l_, 0, mInternalList, 0, l_.Length);
            }
            Array.Copy(items, 0, mInternalList, mInternalListLength, items.Length);
            mInternalListLength = nl;
        }

        /// <summary>
        /// Copies the first length items of the array, growing the same way as Add.
        /// </summary>
        public void AddRange(T[] items, int length)
        {
            int nl = mInternalListLength + length;
            if (nl > mInternalList.Length)
            {
                T[] l_ = mInternalList;
                mInternalList = new T[nl * 2];
                Array.Copy(l_, 0, mInternalList, 0, l_.Length);
            }
            Array.Copy(items, 0, mInternalList, mInternalListLength, length);
            mInternalListLength = nl;
        }

        /// <summary>
        /// Keeps the array and its contents; only the count goes back to zero.
        /// </summary>
        public void Clear()
        {
            mInternalListLength = 0;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Array.Copy(mInternalList, 0, array, arrayIndex, mInternalListLength);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < mInternalListLength; i++)
                yield return mInternalList[i];
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < mInternalListLength; i++)
                if (mInternalList[i].Equals(item))
                    return i;
            return -1;
        }

        public int LastIndexOf(T item)
        {
            for (int i = mInternalListLength - 1; i >= 0 ; i--)
                if (mInternalList[i].Equals(item))
                    return i;
            return -1;
        }

        /// <summary>
        /// Add grows the array and the count first; then items from index on move up one slot and
        /// item is written at index, so [a, b, c] with Insert(1, x) becomes [a, x, b, c].
        /// </summary>
        public void Insert(int index, T item)
        {
            Add(item);
            for (int i = mInternalListLength - 1; i > index; i--)
            {
                mInternalList[i] = mInternalList[i - 1];
            }
            mInternalList[index] = item;
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index == -1)
                return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Moves every later item down one slot and drops the count; the former last slot keeps its
        /// old value.
        /// </summary>
        public void RemoveAt(int index)
        {
            for (int i = index; i < mInternalListLength - 1; i++)
            {
                mInternalList[i] = mInternalList[i+1];
            }
            mInternalListLength--;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Sets the length of the list.
        /// </summary>
        /// <param name="length"></param>
        public void ResetLength(int length)
        {
            // Growing allocates a new array without copying, so existing items become default
            // values; a length within capacity only sets the count.
            if (length > mInternalList.Length)
                mInternalList = new T[length];
            mInternalListLength = length;
        }

        /// <summary>
        /// Unlike ResetLength, growing keeps the items by copying them into an array of exactly
        /// length slots.
        /// </summary>
        public void SetLength(int length)
        {
            if (length > mInternalList.Length)
            {
                T[] l_ = mInternalList;
                mInternalList = new T[length];
                Array.Copy(l_, 0, mInternalList, 0, l_.Length);
            }
            mInternalListLength = length;
        }

        /// <summary>
        /// Returns the backing array itself, with capacity rather than Count elements, so later
        /// changes to the list show through it.
        /// </summary>
        public T[] ToArray()
        {
            return mInternalList;
        }

        /// <summary>
        /// Moves items from offset + length on down to offset, e.g. Count 5 with RemoveRange(1, 2)
        /// copies slots 3 and 4 to 1 and 2 and leaves Count 3; the check only requires length to be
        /// at most Count.
        /// </summary>
        public void RemoveRange(int offset, int length)
        {
            
            if ((mInternalListLength - length) < 0)
                throw new System.IndexOutOfRangeException();

            int high = mInternalListLength - (length);

            for (int i = offset; i < high; i++)
            {
                mInternalList[i] = mInternalList[i + length];
            }

            mInternalListLength -= length;
        }


    }
}
