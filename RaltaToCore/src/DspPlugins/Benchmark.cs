namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// Runs the benchmark tests of a benchmark DSP.
    /// </summary>
    public class Benchmark
    {
        IBenchmarkDsp mDsp;

        public Benchmark(IBenchmarkDsp dsp)
        {
            mDsp = dsp;
        }

        public BenchmarkTest Test
        {
            get { return mDsp.Test; }
            set { mDsp.Test = value; }
        }

        /// <summary>
        /// Runs the selected test count times; a negative result means the test is not available.
        /// </summary>
        public double RunTest(int count)
        {
            return mDsp.RunTest(count);
        }
    }
}
