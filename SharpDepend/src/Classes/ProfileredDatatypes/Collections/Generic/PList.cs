/*
 * List form of the profiled collections: each constructor ends in Init, which creates an
 * InstanceCounter for this list and registers it with ProfilerStatistics under "type name,
 * DEBUGNAME". The profiler then reports the list's Count for as long as the list stays reachable.
 */
using System.Collections.Generic;

namespace SharpDepend.Classes.ProfileredDatatypes.Collections.Generic
{
    public class PList<T> : List<T>
    {
        InstanceCounter COUNTER;
        ProfilerStatistics PROFILER;

        public PList(string DEBUGNAME, object trackedObject) : base()
        {
            Init(DEBUGNAME, trackedObject);
        }

        public PList(string DEBUGNAME, object trackedObject, IEnumerable<T> collection)
            : base(collection)
        {
            Init(DEBUGNAME, trackedObject);
        }

        public PList(string DEBUGNAME, object trackedObject, int capacity)
            : base(capacity)
        {
            Init(DEBUGNAME, trackedObject);
        }

        private void Init(string DEBUGNAME, object trackedObject)
        {
            this.COUNTER = new InstanceCounter(this);
            // A null trackedObject gives the label "NULL" alone.
            this.PROFILER = new ProfilerStatistics(trackedObject == null ? "NULL" : trackedObject.GetType().Name + ", " + DEBUGNAME, this);
        }
    }
}
