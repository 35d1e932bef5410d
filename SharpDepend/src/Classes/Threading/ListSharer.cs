/*
 * Keeps an array snapshot of the list, taken by ListHasUpdated; Count and the indexer read only
 * that snapshot, not the live list.
 */
using System;
using System.Collections.Generic;

namespace SharpDepend.Classes.Threading
{
    public class ListSharer<T>
    {
        private IList<T> mList;
        private T[] mListForReading;
        private int mLength;

        public ListSharer(IList<T> list)
        {
            this.mList = list;
            this.mListForReading = new T[mList.Count];
        }

        public void ListHasUpdated()
        {
            // Example: with a 3-item list and a 0-slot array, a 6-slot array is allocated, 3 items
            // are copied and slots 3 to 5 are reset to default.
            if (mList.Count > mListForReading.Length) mListForReading = new T[mList.Count * 2];
            mList.CopyTo(this.mListForReading, 0);
            Array.Clear(this.mListForReading, mList.Count, this.mListForReading.Length - mList.Count);
            this.mLength = mList.Count;
        }

        public int Count
        {
            get { return this.mLength; }
        }

        public T this[int index]
        {
            get { return this.mListForReading[index]; }
        }
    }
}
