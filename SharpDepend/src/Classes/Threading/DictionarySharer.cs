/*
 * Publishes a dictionary's contents to readers through two copies. After changing the source, the
 * writer calls ListHasUpdated, which copies it into a staging dictionary under a lock and raises a
 * flag. The next indexer or GetEnumerator call sees the flag and, under the same lock, copies the
 * staging dictionary into a fresh one that becomes the readable copy. Until the first update,
 * reads see an empty dictionary.
 */
using System.Collections.Generic;

namespace SharpDepend.Classes.Threading
{
    public class DictionarySharer<TKey, TValue>
    {
        private IDictionary<TKey, TValue> mList;
        private Dictionary<TKey, TValue> mListForReading1, mListForReading2;
        private bool mHasChanged;

        public DictionarySharer(IDictionary<TKey, TValue> list)
        {
            this.mList = list;

            this.mListForReading1 = new Dictionary<TKey, TValue>();
            this.mListForReading2 = new Dictionary<TKey, TValue>();
        }

        public void ListHasUpdated()
        {
            lock (this)
            {
                mListForReading1.Clear();
                foreach (var v in mList)
                {
                    this.mListForReading1.Add(v.Key, v.Value);
                }
                mHasChanged = true;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                if (mHasChanged)
                {
                    lock (this)
                    {
                        UpdateFromOtherThread();
                        mHasChanged = false;
                    }
                }

                return mListForReading2[key];
            }
        }

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
        {
            if (mHasChanged)
            {
                lock (this)
                {
                    UpdateFromOtherThread();
                    mHasChanged = false;
                }
            }

            return mListForReading2.GetEnumerator();
        }

        private void UpdateFromOtherThread()
        {
            var next = new Dictionary<TKey, TValue>();
            foreach (var v in mListForReading1)
            {
                next.Add(v.Key, v.Value);
            }
            // A new dictionary is built instead of refilling the old one, so an enumerator already
            // handed out keeps walking the copy it started on.
            mListForReading2 = next;
        }
    }
}
