/*
 * Holds distinct items while remembering the order they were first added, so the indexer returns
 * items by that position. The list holds exactly the set's items: additions append only when the
 * set accepted the item, and removals filter the list against the set. Enumeration and CopyTo
 * follow the HashSet's order, not insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// Pairs a HashSet for membership with a List that keeps insertion order for the indexer. The
    /// members that modify the set update both collections; the other members go to m_set alone.
    /// </summary>
    public class ListHashSet<TKey> : ISet<TKey>
    {
        HashSet<TKey> m_set = new HashSet<TKey>();
        List<TKey> m_list = new List<TKey>();

        public TKey this[int index]
        {
            get
            {
                return m_list[index];
            }
        }

        public int Count
        {
            get { return ((ISet<TKey>)m_set).Count; }
        }

        public bool IsReadOnly
        {
            get { return ((ISet<TKey>)m_set).IsReadOnly; }
        }

        /// <summary>
        /// A duplicate is rejected by the set, so the list never holds it twice; an item removed
        /// and added again goes to the end.
        /// </summary>
        public bool Add(TKey item)
        {
            bool b = ((ISet<TKey>)m_set).Add(item);
            if (b)
                m_list.Add(item);
            return b;
        }

        public void Clear()
        {
            ((ISet<TKey>)m_set).Clear();
            m_list.Clear();
        }

        public bool Contains(TKey item)
        {
            return ((ISet<TKey>)m_set).Contains(item);
        }

        public void CopyTo(TKey[] array, int arrayIndex)
        {
            ((ISet<TKey>)m_set).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The set is changed first, then the list keeps only what the set still holds, in its
        /// original order.
        /// </summary>
        public void ExceptWith(IEnumerable<TKey> other)
        {
            ((ISet<TKey>)m_set).ExceptWith(other);
            m_list.RemoveAll(item => !m_set.Contains(item));
        }

        public IEnumerator<TKey> GetEnumerator()
        {
            return ((ISet<TKey>)m_set).GetEnumerator();
        }

        public void IntersectWith(IEnumerable<TKey> other)
        {
            ((ISet<TKey>)m_set).IntersectWith(other);
            m_list.RemoveAll(item => !m_set.Contains(item));
        }

        public bool IsProperSubsetOf(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).Overlaps(other);
        }

        /// <summary>
        /// List.Remove searches the list linearly and removes the first equal item.
        /// </summary>
        public bool Remove(TKey item)
        {
            bool b = ((ISet<TKey>)m_set).Remove(item);
            if (b)
                m_list.Remove(item);
            return b;
        }

        public bool SetEquals(IEnumerable<TKey> other)
        {
            return ((ISet<TKey>)m_set).SetEquals(other);
        }

        /// <summary>
        /// Distinct with the set's comparer makes an item listed twice in other toggle once; each
        /// item is removed if present, otherwise appended at the end. ToList takes a snapshot
        /// before any change, so other may be this set.
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<TKey> other)
        {
            foreach (TKey item in other.Distinct(m_set.Comparer).ToList())
                if (!Remove(item))
                    Add(item);
        }

        /// <summary>
        /// The ToList snapshot is taken before adding, so each new item is appended in other's
        /// order.
        /// </summary>
        public void UnionWith(IEnumerable<TKey> other)
        {
            foreach (TKey item in other.ToList())
                Add(item);
        }

        void ICollection<TKey>.Add(TKey item)
        {
            Add(item);
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((ISet<TKey>)m_set).GetEnumerator();
        }
    }
}
