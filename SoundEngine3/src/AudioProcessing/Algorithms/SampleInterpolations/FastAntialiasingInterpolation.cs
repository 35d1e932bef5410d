/*
 * Abstract interpolator with a private halving downsampler whose filter_state carries a quarter of
 * the last odd input into the next call.
 */
namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
	public abstract class FastAntialiasingInterpolation : SampleInterpolationBase
	{
		private int filter_state;

		private void downsample(int[] input_buf, int[] output_buf, int output_count)
		{
			int i, j, k;
			i = k = 0;
			// Two inputs are read per output, so input_buf needs 2*output_count entries; each
			// output is prevOdd/4 + even/2 + odd/4.
			j = output_count * 2;
			while (i < j)
			{
				int sum = this.filter_state + (input_buf[i++] >> 1);
				this.filter_state = input_buf[i++] >> 2;
				output_buf[k++] = sum + this.filter_state;
			}
		}
	}
}
