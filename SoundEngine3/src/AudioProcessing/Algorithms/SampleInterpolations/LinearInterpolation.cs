/*
 * Per-voice linear interpolation keyed by an id. The dictionary keeps each voice's last input
 * sample. When pitch is below 1, the output gets a blend of that stored sample and the new one,
 * weighted by the fractional part of delta. Begin registers the id, and End removes it.
 */
using System.Collections.Generic;

namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public class LinearInterpolation : SampleInterpolationBase
	{
		private Dictionary<int, double> mInterpolationVoices = new Dictionary<int, double>(127);

		public override bool ContainsId(int interpolationId)
		{
			return this.mInterpolationVoices.ContainsKey(interpolationId);
		}

		public override void Process(double sampleIn, ref double sampleOut, double delta, double pitch, InterpolationState state, int interpolationId)
		{
			if (pitch < 1.0)
			{
				if (state == InterpolationState.Begin)
				{
					// Add throws if the id is already registered.
					this.mInterpolationVoices.Add(interpolationId, 0.0);
				}
				double previous;
				if (!this.mInterpolationVoices.TryGetValue(interpolationId, out previous) && state != InterpolationState.End)
				{
					this.mInterpolationVoices.Add(interpolationId, 0.0);
				}
				double current = sampleIn;
				// Example: previous 0.2, current 0.6, delta 3.25 adds 0.2 + 0.4*0.25 = 0.3.
				sampleOut += previous + (current - previous) * (delta - (int)delta);
				this.mInterpolationVoices[interpolationId] = sampleIn;
			}
			else
			{
				// At pitch 1 or above, the sample passes through unblended.
				sampleOut += sampleIn;
				this.mInterpolationVoices[interpolationId] = sampleIn;
			}
			if (state == InterpolationState.End && this.mInterpolationVoices.Count > 0)
			{
				this.mInterpolationVoices.Remove(interpolationId);
			}
		}
	}
}
