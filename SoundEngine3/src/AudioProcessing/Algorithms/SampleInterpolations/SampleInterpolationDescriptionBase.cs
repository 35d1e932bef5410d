/*
 * Converts one channel's source buffer into destination by walking output indices. Each step reads
 * the source sample at the truncated position i*inversePitch and passes the fractional part to the
 * channel interpolator as delta.
 */
using System;

namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public abstract class SampleInterpolationDescriptionBase
	{
		public double Convert(int channel, double[] source, double[] destination, ref int sourceLength, int sourceSampleRate, int destinationSampleRate, InterpolationState state, int interpolationId)
		{
			double pitch = SoundMath.ConvertToPitch(destinationSampleRate, sourceSampleRate);
			double inversePitch = SoundMath.ConvertToPitch(sourceSampleRate, destinationSampleRate);
			double length = pitch * sourceLength;
			// Begin and End each get one extra call with a zero sample into a throwaway variable,
			// so the interpolator can register or drop the voice id. All in-loop calls use
			// Continue.
			if (state == InterpolationState.Begin)
			{
				double beginSample = 0.0;
				this.Process(channel, 0.0, ref beginSample, 0.0, pitch, state, interpolationId);
			}
			for (int i = 0; i < length; i++)
			{
				double position = i * inversePitch;
				double delta = position - (int)position;
				// When destination is full, length is cut to the count written and sourceLength is
				// set to the source position reached, telling the caller how much input was
				// consumed.
				if (i >= destination.Length)
				{
					length = i;
					sourceLength = (int)position;
					break;
				}
				this.Process(channel, source[(int)position], ref destination[i], delta, pitch, InterpolationState.Continue, interpolationId);
			}
			if (state == InterpolationState.End)
			{
				double endSample = 0.0;
				this.Process(channel, 0.0, ref endSample, 0.0, pitch, state, interpolationId);
			}
			// If the loop runs to completion, length is still pitch*sourceLength and may be
			// fractional.
			return length;
		}

		public abstract bool ContainsId(int channelIndex, int interpolationId);

		public abstract void Process(int channelIndex, double sampleIn, ref double sampleOut, double delta, double pitch, InterpolationState state, int interpolationId);
	}
}
