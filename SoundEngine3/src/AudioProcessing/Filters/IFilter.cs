/*
 * Filter contract: clear the internal state, or process an input array into an output array.
 */
namespace SoundEngine3.AudioProcessing.Filters
{
    public interface IFilter
    {
        void Reset();
        void Process(double[] input, double[] output);
    }
}
