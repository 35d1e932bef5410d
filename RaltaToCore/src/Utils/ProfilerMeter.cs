using System.Collections.Generic;
using System.Diagnostics;

namespace RaltaTo.Core.Utils
{
    /// <summary>
    /// Times two ways of doing the same work under one name, e.g. the native and the managed
    /// reverb: Start1/Stop1 time the first, Start2/Stop2 the second. Lock StopWatchResults while
    /// reading it.
    /// </summary>
    public static class ProfilerMeter
    {
        public static readonly Dictionary<string, ProfilerMeterResult> StopWatchResults = new Dictionary<string, ProfilerMeterResult>();

        public static void Start1(string name)
        {
            lock (StopWatchResults)
                Get(name).Watch1.Restart();
        }

        public static void Stop1(string name)
        {
            lock (StopWatchResults)
            {
                ProfilerMeterResult result = Get(name);
                result.Watch1.Stop();
                result.Result1 = result.Watch1.Elapsed.TotalMilliseconds;
            }
        }

        public static void Start2(string name)
        {
            lock (StopWatchResults)
                Get(name).Watch2.Restart();
        }

        public static void Stop2(string name)
        {
            lock (StopWatchResults)
            {
                ProfilerMeterResult result = Get(name);
                result.Watch2.Stop();
                result.Result2 = result.Watch2.Elapsed.TotalMilliseconds;
            }
        }

        static ProfilerMeterResult Get(string name)
        {
            ProfilerMeterResult result;
            if (!StopWatchResults.TryGetValue(name, out result))
            {
                result = new ProfilerMeterResult();
                StopWatchResults.Add(name, result);
            }
            return result;
        }
    }
}
