/*
 * Contract for a per-channel interpolator: Process accumulates into sampleOut, and ContainsId
 * reports whether a voice id is tracked.
 */
namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public abstract class SampleInterpolationBase
	{
		public abstract void Process(double sampleIn, ref double sampleOut, double delta, double pitch, InterpolationState state, int interpolationId);

		public abstract bool ContainsId(int interpolationId);
	}
}
