/*
 * Computes the per-step increment that ramps lastValue to newValue over length steps; for example,
 * 0 to 1 over 4 steps gives 0.25.
 */
namespace SoundEngine3.AudioProcessing.Algorithms
{
    public static class SmoothHelper
    {
        public static double GetStep(double lastValue, double newValue, double length)
        {
            return ((newValue - lastValue) / length);
        }
    }
}
