/*
 * Three-band equalizer: init_3band_state sets two cutoff coefficients, do_3band sets the low, mid
 * and high gains, and Process runs each sample through two cascaded four-stage one-pole lowpass
 * chains. The low band is the output of the low-cutoff chain. The high band is the input delayed
 * by three samples minus the high-cutoff chain, and the mid band is whatever the delayed input has
 * left after low and high. Filter state carries across Process calls. Reset also zeroes the gains,
 * so output stays silent until do_3band is called again.
 */
using System;
namespace SoundEngine3.AudioProcessing.Filters
{
    public class FilterEQ : IFilter
    {
        public double lf;
        public double f1p0;
        public double f1p1;
        public double f1p2;
        public double f1p3;

        public double hf;
        public double f2p0;
        public double f2p1;
        public double f2p2;
        public double f2p3;

        public double sdm1;
        public double sdm2;
        public double sdm3;

        public double lg;
        public double mg;
        public double hg;
        const double vsa = (1.0 / 4294967295.0);
        double l;
        double m;
        double h;
        public FilterEQ()
        {
            Reset();
        }
        public void init_3band_state(double lowfreq, double highfreq, double mixfreq)
        {
            // For lowfreq 200 at mixfreq 44100 this gives 2*sin(pi*0.004535), about 0.0285; larger
            // ratios give larger per-sample smoothing steps.
            lf = 2 * Math.Sin(Math.PI * (lowfreq / mixfreq));   // Set the low and high pass cutoffs
            hf = 2 * Math.Sin(Math.PI * (highfreq / mixfreq));   // Not overly critical where they are set... 100-200 for low, 4-6K for high
        }
        public void do_3band(double band1, double band2, double band3)
        {
            lg = band1;
            mg = band2;
            hg = band3;
        }
        public void Reset()
        {
            f1p0 = 0.0; f1p1 = 0.0; f1p2 = 0.0; f1p3 = 0.0; f2p0 = 0.0; f2p1 = 0.0; f2p2 = 0.0; f2p3 = 0.0; sdm1 = 0.0; sdm2 = 0.0; sdm3 = 0.0; lg = 0.0; mg = 0.0; hg = 0.0;
        }
        public void Process(double[] input, double[] output)
        {
            int length = input.Length;
            for (int i = 0; i < length; i++)
            {
                f1p0 += (lf * (input[i] - f1p0)) + vsa;  // Denormalising noise
                f1p1 += lf * (f1p0 - f1p1);
                f1p2 += lf * (f1p1 - f1p2);
                f1p3 += lf * (f1p2 - f1p3);
                l = f1p3;

                f2p0 += (hf * (input[i] - f2p0)) + vsa;
                f2p1 += hf * (f2p0 - f2p1);
                f2p2 += hf * (f2p1 - f2p2);
                f2p3 += hf * (f2p2 - f2p3);

                // sdm3 holds the input from three samples back, and the shift below runs only
                // after h and m are computed, so that older sample is what gets used here.
                h = sdm3 - f2p3;
                m = sdm3 - (h + l);
                // Multiply
                l *= lg;
                m *= mg;
                h *= hg;

                sdm3 = sdm2;
                sdm2 = sdm1;
                sdm1 = input[i];

                output[i] = (l + m + h); // Calculation of final sample
            }
        }
    }
}
