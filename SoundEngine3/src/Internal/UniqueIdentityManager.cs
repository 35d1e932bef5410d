/*
 * Gives each registered object a unique integer ID and keeps a map from ID to object. All changes
 * are skipped while Enable is false.
 */
using System;
using System.Collections.Generic;

namespace SoundEngine3.Internal
{
    public class UniqueIdentityManager<T> where T : IUniqueIdentity
    {
        public bool Enable { get; set; } = true;

        private Dictionary<int, T> mIdentities = new Dictionary<int, T>();
        private HashSet<T> mUniqueObjects = new HashSet<T>();

        public void AddExistedIndentity(int id, T obj)
        {
            if (Enable)
            {
                // The object must already hold a registered ID or this throws; it is then moved to
                // id. The call throws if id belongs to another object.
                ReleaseIdentity(obj);

                obj.SetId(id);
                if (mUniqueObjects.Add(obj) == false)
                    throw new Exception("Object already exist");
                mIdentities.Add(id, obj);
            }
        }

        public int GetNewIdentity(T obj)
        {
            if (Enable)
            {
                int res = 0;
                // Picks the smallest unused ID starting at zero: with 0, 1 and 3 taken it returns
                // 2. Returns -1 without touching the object when disabled.
                for (; mIdentities.ContainsKey(res); res++) { }

                obj.SetId(res);
                if (mUniqueObjects.Add(obj) == false)
                    throw new Exception("Object already exist");

                mIdentities.Add(res, obj);
                return res;
            }
            return -1;
        }

        public void ReleaseIdentity(T obj)
        {
            if (Enable)
            {
                // Checks that the ID exists and belongs to this object, then unregisters it and
                // sets its ID back to -1.
                if (!mIdentities.ContainsKey(obj.ID))
                    throw new SoundEngine3InternalException("ID " + obj.ID + " did not exist.");
                if (!mIdentities[obj.ID].Equals(obj))
                    throw new SoundEngine3InternalException(
                        "ID " + obj.ID + " did not match with object " + obj.GetType().Name);
                if (mUniqueObjects.Remove(obj) == false)
                    throw new Exception("Object did not exist");
                mIdentities.Remove(obj.ID);
                obj.SetId(-1);
            }
        }

        /// <summary>
        /// Returns the default value when the ID is not registered.
        /// </summary>
        public T Find(int id)
        {
            if (mIdentities.ContainsKey(id))
                return mIdentities[id];

            return default(T);
        }
    }
}
