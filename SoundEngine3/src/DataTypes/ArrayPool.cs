/*
 * Reuses arrays grouped by length. GetObject hands out a free array of the asked size, or has the
 * OnObjectCreated handler make one. ReleaseObject moves the array back to the free list for its
 * size and raises OnObjectCleanUp. Every array the pool creates is remembered, so release rejects
 * arrays from elsewhere. Locking uses the free-array table; Reset takes the lock through each
 * ReleaseObject call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoundEngine3.DataTypes {
    public class ArrayPool<T> {
        /// <summary>
        /// Free arrays per length. This table is also the lock object.
        /// </summary>
        private Dictionary<int, List<T[]>> mAvailable;
        /// <summary>
        /// Handed-out arrays per length. GetObject adds a new length's key to both tables together.
        /// </summary>
        private Dictionary<int, List<T[]>> mInUse;
        private HashSet<T[]> mAll = new HashSet<T[]>();

        public event EventOnObjectCleanUp<T[]> OnObjectCleanUp;
        public event EventOnObjectsCreated<T[]> OnObjectCreated;

        public ArrayPool() {
            mAvailable = new Dictionary<int, List<T[]>>();
            mInUse = new Dictionary<int, List<T[]>>();
        }

        public T[] GetObject(int arraySize) {
            lock (mAvailable) {
                // Mange newly detected array size
                if (mAvailable.ContainsKey(arraySize) == false) {
                    mAvailable.Add(arraySize, new List<T[]>());
                    mInUse.Add(arraySize, new List<T[]>());
                }

                List<T[]> available = mAvailable[arraySize];
                List<T[]> inUse = mInUse[arraySize];

                // Is there an available object
                if (available.Count != 0) {
                    T[] obj = available[0];
                    inUse.Add(obj);
                    available.RemoveAt(0);
                    return obj;
                }

                // No available objects, create new one

                T[] p = null;
                // OnObjectCreated must have a subscriber, which fills p through ref. The pool does
                // not check the array's length.
                OnObjectCreated(ref p, arraySize);

                mAll.Add(p);
                inUse.Add(p);

                return p;
            }
        }

        /// <summary>
        /// arraySize must be the key the array was taken under. It is not read from the array.
        /// </summary>
        public void ReleaseObject(T[] pooledObject, int arraySize) {
            lock (mAvailable) {
                if (mAll.Contains(pooledObject) == false)
                    throw new Exception("Can not remove an array object that is not from this pool");

                // A second release of the same array fails here, because it is no longer in use.
                if (mInUse[arraySize].Remove(pooledObject) == false)
                    throw new Exception("Can not remove an array object that is not in use");

                mAvailable[arraySize].Add(pooledObject);

                // Runs after the array is back in the free list. It also needs a subscriber.
                OnObjectCleanUp(pooledObject);
            }
        }

        public void Reset() {
            foreach (var item in mInUse) {
                // Walks back to front so removals don't shift entries still to visit. Each array's
                // own Length serves as the key.
                for (int i = item.Value.Count - 1; i >= 0; --i) {
                    ReleaseObject(item.Value[i], item.Value[i].Length);
                }
            }
        }

        public bool IsMyObject(T[] value) {
            lock (mAvailable) {
                return mAll.Contains(value);
            }
        }

        public bool IsInUse(T[] value) {
            lock (mAvailable) {
                // A length never requested has no key, so this returns false instead of throwing.
                return mInUse.ContainsKey(value.Length) && mInUse[value.Length].Contains(value);
            }
        }
    }
}
