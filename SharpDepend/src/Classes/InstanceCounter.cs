/*
 * Keeps a process-wide count of live InstanceCounter objects for each runtime type of the object
 * each one tracks. The constructor raises the count for that type and the finalizer lowers it,
 * removing the entry at zero, both under a lock on the shared dictionary. Counts fall only when
 * the garbage collector finalizes a counter, so ReportStatistic, which writes one "Type: n
 * instances." line per type, can lag behind objects no longer in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SharpDepend.Classes
{
    public class InstanceCounter
    {
        public InstanceCounter(object trackedObject)
        {
            // A null tracked object throws at GetType before anything is counted.
            mTrackedObject = trackedObject;
            Type t = trackedObject.GetType();
            lock (sAllInstances)
            {
                if (!sAllInstances.ContainsKey(t))
                {
                    sAllInstances.Add(t, 1);
                }
                else
                {
                    sAllInstances[t]++;
                }
            }
        }

        ~InstanceCounter()
        {
            Type t = mTrackedObject.GetType();
            lock (sAllInstances)
            {
                if (sAllInstances.ContainsKey(t))
                {
                    int instances = --sAllInstances[t];
                    if (instances == 0)
                    {
                        sAllInstances.Remove(t);
                    }
                }
                else
                {
                    throw new Exception("Internal error in InstanceCounter destructor.");
                }
            }
        }

        public static string ReportStatistic()
        {
            StringBuilder result = new StringBuilder();
            lock (sAllInstances)
            {
                foreach (var pair in sAllInstances)
                {
                    result.Append(pair.Key.Name);
                    result.Append(": ");
                    result.Append(pair.Value);
                    result.Append(" instances.\n");
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Holding the tracked object keeps it reachable for as long as this counter is.
        /// </summary>
        object mTrackedObject;
        static Dictionary<Type, int> sAllInstances = new Dictionary<Type, int>();
    }
}
