/*
 * Keeps a global count of live objects per runtime type: each counter created for an object
 * increments that type's entry, and the counter's finalizer decrements it. The count therefore
 * drops only after the garbage collector finalizes the counter held by that object. The shared
 * dictionary is locked for every read and write.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SoundEngine3.Debug
{
    public class InstanceCounter
    {
        object mTrackedObject;
        static Dictionary<Type, int> sAllInstances = new Dictionary<Type, int>();

        public InstanceCounter(object trackedObject)
        {
            mTrackedObject = trackedObject;
            Type t = trackedObject.GetType();
            lock (sAllInstances)
            {
                if (!sAllInstances.ContainsKey(t)) sAllInstances.Add(t, 1);
                else sAllInstances[t]++;
            }
        }

        ~InstanceCounter()
        {
            Type t = mTrackedObject.GetType();
            lock (sAllInstances)
            {
                if (sAllInstances.ContainsKey(t))
                {
                    int val = --sAllInstances[t];
                    // Entries that reach zero are removed, so the report lists only types that
                    // still have live instances.
                    if (val == 0) sAllInstances.Remove(t);
                }
                else throw new Exception("Internal error in InstanceCounter destructor.");
            }
        }

        public static string ReportStatistic()
        {
            StringBuilder builder = new StringBuilder();
            lock (sAllInstances)
            {
                foreach (var pair in sAllInstances) builder.Append(pair.Key.Name).Append(": ").Append(pair.Value).Append(" instances.\n");
            }
            return builder.ToString();
        }
    }
}
