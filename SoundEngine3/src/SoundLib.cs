/*
 * Provides three buffer helpers: clearing a range, testing for audible content and mixing one
 * buffer into another. Each one uses the registered native library when one is set and a managed
 * loop otherwise.
 */
using System;
using System.Linq;

namespace SoundEngine3
{
    public static class SoundLib
	{
        public static INativeLib NativeDsp;

		public static void SetNativeLib( INativeLib nativeDsp ) {
			NativeDsp = nativeDsp;
		}

		public static void ClearAudio(double[] samples, int offset, int length)
		{
			if (NativeDsp != null) {
				NativeDsp.ClearAudio(samples, offset, length);
			}
			else {
				Array.Clear( samples, offset, length );
			}
		}

		public static  bool HasAudio(double[] samples)
        {
            if (NativeDsp != null)
            {
                return NativeDsp.HasAudio(samples);
            }
            else
            {
                // Any sample whose absolute value exceeds 0.00001 counts as audio; for example,
                // 0.00002 returns true. An empty array returns false.
                for (int index = samples.Length - 1; index >= 0; index--)
                {
                    double sample = samples[index];

                    if (sample > 0.00001 || sample < -0.00001)
                        return true;
                }
                return false;
            }
        }

		public static  void Merge(double[] to, double[] from, double volume)
		{
			if (NativeDsp != null) {
				NativeDsp.Merge(to, from, volume);
			}
			else
			{
				// Loops over the length of the destination array, so the source must be at least
				// that long. For example, 0.5 + 0.2 × 0.5 gives 0.6.
				for (int index = to.Length - 1; index >= 0; index--)
					to[index] += from[index] * volume;                    
			}

		}
	}
}
