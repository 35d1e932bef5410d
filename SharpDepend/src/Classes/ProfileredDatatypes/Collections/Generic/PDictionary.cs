/*
 * Dictionary whose constructors all finish in Init, which registers it with ProfilerStatistics so
 * its Count appears in the profiler report under the tracked object's type name and the debug
 * name. The statistics entry lives as long as this dictionary holds it in its field, because the
 * static registry holds it only weakly.
 */
using System.Collections.Generic;

namespace SharpDepend.Classes.ProfileredDatatypes.Collections.Generic
{
    public class PDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        InstanceCounter COUNTER;
        ProfilerStatistics PROFILER;

        public PDictionary(string DEBUGNAME, object trackedObject) : base()
        {
            Init(DEBUGNAME, trackedObject);
        }

        public PDictionary(string DEBUGNAME, object trackedObject, int capacity) : base(capacity)
        {
            Init(DEBUGNAME, trackedObject);
        }

        public PDictionary(string DEBUGNAME, object trackedObject, IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
            Init(DEBUGNAME, trackedObject);
        }

        private void Init(string DEBUGNAME, object trackedObject)
        {
            this.COUNTER = new InstanceCounter(this);
            // When trackedObject is null the label is just "NULL" and DEBUGNAME is left out.
            this.PROFILER = new ProfilerStatistics(trackedObject == null ? "NULL" : trackedObject.GetType().Name + ", " + DEBUGNAME, this);
        }
    }
}
