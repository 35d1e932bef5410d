/*
 * Two-pole resonant lowpass made of cascaded one-pole stages buf0 and buf1, with output taken from
 * buf1. The difference between the stages is fed back into the first stage, scaled by fb, to add
 * resonance near the cutoff. Reset restores Cutoff from OriginalCutoff and zeroes the stages.
 */
namespace SoundEngine3.AudioProcessing.Filters
{
    /// <summary>
    /// a 2-pole resonant lowpass filter.
    /// </summary>
    public sealed class FilterResonance : IFilter
    {
        /// <summary>
        /// Cutoff coefficient
        /// </summary>
        public double Cutoff;
        public double OriginalCutoff = 0.9;
        //resonance amount
        public double Res = 0.8;
        //filter internal state
        private double fb;
        private double buf0;
        private double buf1;
        private double m_bitrateType = 1;

        public void Reset()
        {
            buf0 = 0;
            buf1 = 0;
            Cutoff = OriginalCutoff;
        }
        public void SetBitrate(double bitrate)
        {
            m_bitrateType = 44100.0 / bitrate;
        }

        /// <summary>
        /// run
        /// </summary>
        public void Process(double[] input, double[] output)
        {
            int length = input.Length;
            for (int i = 0; i < length; i++)
            {
                if (Cutoff < 0.0001)
                {
                    // The clamp is written back into Cutoff, so it persists after Process returns.
                    Cutoff = 0.0001;
                };
                // Example: Res 0.8 and Cutoff 0.5 give fb = 0.8 + 1.6 = 2.4; feedback rises
                // steeply as Cutoff approaches 1.
                fb = Res + Res / (1 - Cutoff);
                buf0 += Cutoff * (input[i] - buf0 + fb * (buf0 - buf1));
                buf1 += Cutoff * (buf0 - buf1);
                output[i] = buf1;
            }
        }
    }
}
