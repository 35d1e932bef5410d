/*
 * Keeps a dictionary for lookups by key and a list of pairs for lookups by position and for
 * enumeration in the order of adding; after Add("a", 1) and Add("b", 2), index 1 gives 2.
 */
using System.Collections;
using System.Collections.Generic;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// A dictionary that also reaches its values by index, in the order the keys were added.
    /// </summary>
    public class ListDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> mDictionary = new Dictionary<TKey, TValue>();
        private readonly List<KeyValuePair<TKey, TValue>> mList = new List<KeyValuePair<TKey, TValue>>();

        public int Count { get { return mList.Count; } }

        public TValue this[int index] { get { return mList[index].Value; } }

        public TValue this[TKey key] { get { return mDictionary[key]; } }

        public void Add(TKey key, TValue value)
        {
            // The dictionary goes first: a duplicate key throws here, before the list grows, so
            // both keep the same count.
            mDictionary.Add(key, value);
            mList.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool ContainsKey(TKey key)
        {
            return mDictionary.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
