using System.Diagnostics;

namespace RaltaTo.Core.Utils
{
    /// <summary>
    /// The last times of one ProfilerMeter name, in milliseconds: Result1 of the first way,
    /// Result2 of the second.
    /// </summary>
    public class ProfilerMeterResult
    {
        public double Result1;
        public double Result2;

        internal readonly Stopwatch Watch1 = new Stopwatch();
        internal readonly Stopwatch Watch2 = new Stopwatch();
    }
}
