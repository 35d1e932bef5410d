/*
 * Resamples a buffer by taking, for each output index, the input sample at the truncated scaled
 * index, with no interpolation or filtering. The output array is replaced only when it is too
 * small, and the return value gives the count of valid samples.
 */
using System;

namespace SoundEngine3.AudioProcessing.Algorithms
{
	public static class Converter
	{
		public static int SimpleResample(double[] input, int inputLength, double inputSampleRate, ref double[] output, double outputSampleRate)
		{
            double ratio = outputSampleRate / inputSampleRate;
            double inverseRatio = inputSampleRate / outputSampleRate;
			int outputLength = (int)(inputLength * ratio);
			if (outputLength > output.Length)
				output = new double[outputLength];
			for (int i = 0; i < outputLength; i++)
			{
				// Example: 44100 to 22050 gives inverseRatio 2, so output[3] takes input[6].
				int sourceIndex = (int)(i * inverseRatio);
				output[i] = input[sourceIndex];
			}
			return outputLength;
		}
	}
}
