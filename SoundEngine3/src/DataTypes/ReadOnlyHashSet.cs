/*
 * Exposes only membership tests and enumeration over a HashSet. It keeps the given set itself, so
 * later changes to that set show through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace SoundEngine3.DataTypes {
    public class ReadOnlyHashSet<T> : IEnumerable<T> {
        private HashSet<T> mSet;

        public ReadOnlyHashSet(HashSet<T> set) {
            // Rejected here so that Contains and enumeration never meet a null set.
            if (set == null) {
                throw new System.ArgumentNullException("set");
            }
            mSet = set;
        }

        public bool Contains(T item) {
            return mSet.Contains(item);
        }

        public IEnumerator<T> GetEnumerator() {
            return mSet.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return mSet.GetEnumerator();
        }
    }
}
