/*
 * Creates stopwatches and pairs StartMemorySnapshot with a named StopMemorySnapshot; the report
 * maps names to text.
 */
using System.Collections.Generic;

namespace SharpDepend
{
    public interface IStopwatchManager
    {
        double TickTime { get; }
        IStopwatch CreateStopwatch();
        void StartMemorySnapshot();
        void StopMemorySnapshot(string name);
        Dictionary<string, string> GetMemorySnapshotsReport();
    }
}
