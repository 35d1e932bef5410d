using System;
using System.Linq;
namespace SoundEngine3.AudioProcessing.Filters
{
    public class FilterEQFast : IFilter
    {
        /// <summary>
        /// Sample rate
        /// </summary>
        public double SampleRate = 44.1 * 1000.0;
        /// <summary>
        /// The cutoff frequency
        /// </summary>
        public double Frequency = 2000;
        /// <summary>
        /// Control volyme of the low filter
        /// </summary>
        public double low_volyme;
        /// <summary>
        /// Control volyme of the mid filter
        /// </summary>
        public double mid_volyme;
        /// <summary>
        /// Control volyme of the high filter
        /// </summary>
        public double hi_volyme;

        /// <summary>
        /// Q = tanh(reso); this is a value from zero to one.
        /// </summary>
        public double Q = 1;
        public double L = 1;
        public double B = 1;
        public double H = 1;
        public double N = 1;
        public double F1 = 1;
        public double Q1 = 1;
        public double D1 = 0;
        public double D2 = 0;

        public FilterEQFast()
        {
            Init();
            low_volyme = 1;
            mid_volyme = 1;
            hi_volyme = 1;
        }

        public void Init()
        {
            Q1 = 1 / Q;
            // Init must run again after changing Q, Frequency or SampleRate, and a Q of zero makes
            // Q1 infinite. The defaults give an F1 of about 0.284.
            F1 = 2 * Math.Sin(Math.PI * Frequency / SampleRate);
        }
        public void Reset()
        {
            L = 0; B = 0; H = 0; N = 0; F1 = 1; Q1 = 1; D1 = 0; D2 = 0;
            Init();

        }
        /// <summary>
        /// Filters the specified samples.
        /// </summary>
        /// <param name="inputSamples">The samples.</param>
        public void Process(double[] inputSamples, double []outputSamples)
        {
            int length = inputSamples.Length;
            for (int i = 0; i < length; i++)
            {
                // Order matters: L uses the previous D1 and D2, H uses the new L, and B uses the
                // new H.
                L = D2 + F1 * D1;
                H = inputSamples[i] - L - Q1 * D1;                

                // Near-zero high-pass values are flushed to zero so a tiny residue does not keep
                // circulating through D1.
                if ((H < 0.00001) && (H > -0.00001)) H = 0;
                B = F1 * H + D1;                
                D1 = B;
                D2 = L;

                outputSamples[i] = (L * low_volyme + B * mid_volyme + H * hi_volyme);
            }
        }
        /// <summary>
        /// This only stores the rate; call Init afterwards for F1 to follow it.
        /// </summary>
        public void SetBitrate(double bitrate)
        {
            SampleRate = bitrate;
        }
    }

}
