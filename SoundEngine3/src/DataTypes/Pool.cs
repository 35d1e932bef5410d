/*
 * Reuses instances of a reference type. GetObject takes the oldest free instance or creates a new
 * one. ReleaseObject puts an instance back and disposes it if it is IDisposable. New instances
 * come from ManualCreateInstance when a handler is set, and otherwise from T's parameterless
 * constructor. All exposes the live set of every instance created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoundEngine3.DataTypes {
    public class Pool<T> where T : class {

        private List<T> mAvailable;
        private List<T> mInUse;
        private HashSet<T> mAll;
        public HashSet<T> All {
            get { return mAll; }
        }

        public event EventOnObjectCreated<T> ManualCreateInstance;

        public Pool() {
            mAvailable = new List<T>();
            mInUse = new List<T>();
            mAll = new HashSet<T>();
        }

        public T GetObject() {
            lock (mAvailable) {
                if (mAvailable.Count != 0) {
                    // Get existing object from pool
                    var obj = mAvailable[0];
                    mInUse.Add(obj);
                    mAvailable.RemoveAt(0);
                    return obj;
                } else {
                    // Pool is empty, create new object and get that

                    EventOnObjectCreated<T> manualCreateInstance = ManualCreateInstance;
                    if (manualCreateInstance != null) {
                        var newObj = manualCreateInstance();
                        mInUse.Add(newObj);
                        mAll.Add(newObj);
                        return newObj;
                    }

                    // Needs T to have a public parameterless constructor. The class constraint
                    // alone does not ensure one.
                    T instance = (T)Activator.CreateInstance(typeof(T));
                    mInUse.Add(instance);
                    mAll.Add(instance);
                    return instance;
                }

            }
        }

        public void ReleaseObject(T pooledObject) {
            lock (mAvailable) {
                // Pool an object

                mAvailable.Add(pooledObject);
                mInUse.Remove(pooledObject);

                // Disposal happens on release, so a disposable instance taken from the pool again
                // has already been disposed once.
                if (pooledObject is IDisposable)
                    (pooledObject as IDisposable).Dispose();
            }
        }

        public void Reset() {
            // Walks back to front because ReleaseObject removes from mInUse.
            for (int i = mInUse.Count - 1; i >= 0; --i) {
                ReleaseObject(mInUse[i]);
            }
        }
    }
}
