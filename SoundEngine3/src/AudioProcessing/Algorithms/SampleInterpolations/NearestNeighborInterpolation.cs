/*
 * Pass-through interpolator: it adds each input unchanged, keeps no per-voice state and reports
 * every id as present.
 */
namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public class NearestNeighborInterpolation : SampleInterpolationBase
	{
		public override bool ContainsId(int interpolationId)
		{
			return true;
		}

		public override void Process(double sampleIn, ref double sampleOut, double delta, double pitch, InterpolationState state, int interpolationId)
		{
			sampleOut += sampleIn;
		}
	}
}
