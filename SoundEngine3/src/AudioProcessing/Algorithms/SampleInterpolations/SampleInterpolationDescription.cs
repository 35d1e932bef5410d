/*
 * Holds one interpolator of type TSampleInterpolationBase per channel, each built with its
 * parameterless constructor when the description is created. Process and ContainsId calls are
 * routed to the interpolator for the given channel index. Only Process checks that the index lies
 * in 0..Channels-1 and throws IndexOutOfRangeException otherwise. ContainsId indexes the array
 * directly.
 */
using System;

namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public class SampleInterpolationDescription<TSampleInterpolationBase> : SampleInterpolationDescriptionBase where TSampleInterpolationBase : SampleInterpolationBase, new()
	{
        public int Channels { get; private set; }
        public int InterpolationVoices { get; set; }
        public TSampleInterpolationBase[] Interpolations { get; private set; }

		public SampleInterpolationDescription(int channels)
		{
			this.Channels = channels;
			this.Interpolations = new TSampleInterpolationBase[channels];
			this.OnSetInterpolations(this.Interpolations, channels);
		}

		/// <summary>
		/// Fills the first interpolationCount slots with new instances, so the count must not
		/// exceed the array length.
		/// </summary>
		public void OnSetInterpolations(TSampleInterpolationBase[] interpolations, int interpolationCount)
		{
			for (int i = 0; i < interpolationCount; i++)
			{
                interpolations[i] = new TSampleInterpolationBase();
			}
		}

		public override void Process(int channelIndex, double sampleIn, ref double sampleOut, double delta, double pitch, InterpolationState state, int interpolationId)
		{
			if (channelIndex < 0 || channelIndex >= this.Channels)
			{
				throw new IndexOutOfRangeException();
			}
			this.Interpolations[channelIndex].Process(sampleIn, ref sampleOut, delta, pitch, state, interpolationId);
		}

		public override bool ContainsId(int channelIndex, int interpolationId)
		{
			return this.Interpolations[channelIndex].ContainsId(interpolationId);
		}
	}
}
