/*
 * Stopwatch manager built on Environment.TickCount, the milliseconds since system start. Each
 * stopwatch stores the count at Start and the difference at Stop, so ElapsedTicks is in
 * milliseconds; the memory snapshot methods do nothing and the report is always empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SharpDepend.Classes
{
    public class OriginalStopwatch : IStopwatchManager
    {
        public double TickTime
        {
            get { return Environment.TickCount; }
        }

        public IStopwatch CreateStopwatch()
        {
            return new Stopwatch();
        }

        class Stopwatch : IStopwatch
        {
            int mStart;

            public double ElapsedTicks { get; private set; }

            public void Start()
            {
                mStart = Environment.TickCount;
            }

            public void Stop()
            {
                // int subtraction wraps in the default unchecked context, so the difference stays
                // correct across one TickCount wrap; Stop without Start measures from 0.
                ElapsedTicks = Environment.TickCount - mStart;
            }
        }

        public void StartMemorySnapshot()
        {
        }

        public void StopMemorySnapshot(string name)
        {
        }

        public System.Collections.Generic.Dictionary<string, string> GetMemorySnapshotsReport()
        {
            return new Dictionary<string, string>();
        }
    }
}
