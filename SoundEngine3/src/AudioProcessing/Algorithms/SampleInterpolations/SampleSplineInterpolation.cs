/*
 * Abstract subclass of SampleInterpolationBase that adds no members.
 */
namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public abstract class SampleSplineInterpolation : SampleInterpolationBase
	{
	}
}
