/*
 * Contract for a DSP that runs its selected BenchmarkTest with a count and returns a double
 * result.
 */
namespace RaltaTo.Core.DspPlugins
{
    public interface IBenchmarkDsp
    {
        BenchmarkTest Test { get; set; }
        double RunTest(int count);
    }
}
