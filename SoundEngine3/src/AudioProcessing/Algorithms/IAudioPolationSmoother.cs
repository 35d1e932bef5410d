/*
 * Shared contract letting callers run either smoother on a sample array in place.
 */
namespace SoundEngine3.AudioProcessing.Algorithms
{
    public interface IAudioPolationSmoother
    {
        void Process(double[] audio);
    }
}
