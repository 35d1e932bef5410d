using System;


namespace SoundEngine3.AudioProcessing.Algorithms
    {
    /// <summary>
    /// Algorithm for Fast Fourier transform.
    /// </summary>
    public class FFT
        {
        /// <summary>
        /// Reused zero-padded input for non-power-of-two lengths, grown only when too short.
        /// </summary>
        double[] m_fakeCopy;

        /// <summary>
        /// Performs the real Fourier Transform (or its inversion, via the p_bInverseTransform flag)
        /// of the specified sequence of Real and (optionally) Imaginary values, to the specified
        /// sequence of Real and Imaginary values. If the Imaginary part of the input sequence is
        /// not applicable (as would be the case when transforming non-complex input values)
        /// you would pass a null in its place.
        /// </summary>
        /// <param name="p_nSamples"></param>
        /// <param name="p_bInverseTransform"></param>
        /// <param name="p_lpRealIn"></param>
        /// <param name="p_lpImagIn"></param>
        /// <param name="p_lpRealOut"></param>
        /// <param name="p_lpImagOut"></param>
        public void fft_double(uint p_nSamples,
                                    bool p_bInverseTransform,
                                    double[] p_lpRealIn,
                                    double[] p_lpImagIn,
                                    double[] p_lpRealOut,
                                    double[] p_lpImagOut)
        {
        
            // Returns without writing when any required array is null. Outputs must hold
            // p_nSamples values.
            if (p_lpRealIn == null || p_lpRealOut == null || p_lpImagOut == null)
                {
                return;
                }

            uint NumBits;  /* Number of bits needed to store indices */
            uint i, j, k, n;
            uint BlockSize, BlockEnd;

            double angle_numerator = 2.0 * System.Math.PI;
            double tr, ti;     /* temp real, temp imaginary */

            // Pads the whole input with zeros up to p_lpImagOut.Length, which is assumed a power
            // of two and no shorter than the input. e.g. 700 samples with 1024-long outputs
            // transform over 1024.
            if (!IsPowerOfTwo(p_nSamples))
                {
                if (m_fakeCopy == null || m_fakeCopy.Length < p_lpImagOut.Length)
                    {
                    m_fakeCopy = new double[p_lpImagOut.Length];
                    }



                Array.Copy(p_lpRealIn, m_fakeCopy, p_lpRealIn.Length);
                Array.Clear(m_fakeCopy, p_lpRealIn.Length, m_fakeCopy.Length - p_lpRealIn.Length);
                p_nSamples = (uint)p_lpImagOut.Length;
                p_lpRealIn = m_fakeCopy;
                }

            // Negating the angle gives the inverse. Only the inverse divides by N, so forward bins
            // are unscaled and Amplitude divides by a length.
            if (p_bInverseTransform)
                angle_numerator = -angle_numerator;

            // For a power of two this equals log2; e.g. 1024 gives 10.
            NumBits = NumberOfBitsNeeded(p_nSamples);

            //
            //   Do simultaneous data copy and bit-reversal ordering into outputs...
            //
            for (i = 0; i < p_nSamples; i++)
                {
                // With 3 bits, index 1 (001) goes to 4 (100). This puts inputs in the order the
                // in-place butterflies need.
                j = ReverseBits(i, NumBits);
                p_lpRealOut[j] = p_lpRealIn[i];
                p_lpImagOut[j] = (p_lpImagIn == null) ? 0.0 : p_lpImagIn[i];
                }

            //
            //   Do the FFT itself...
            //

            BlockEnd = 1;
            for (BlockSize = 2; BlockSize <= p_nSamples; BlockSize <<= 1)
                {
                double delta_angle = angle_numerator / BlockSize;
                // Twiddles come from the recurrence x(n) = 2cos(δ)·x(n−1) − x(n−2). Starting at
                // −2δ and −δ, the first value is angle 0, so no Sin or Cos is called per
                // butterfly.
                double sm2 = System.Math.Sin(-2 * delta_angle);
                double sm1 = System.Math.Sin(-delta_angle);
                double cm2 = System.Math.Cos(-2 * delta_angle);
                double cm1 = System.Math.Cos(-delta_angle);
                double w = 2 * cm1;
                double ar0, ar1, ar2, ai0, ai1, ai2;

                for (i = 0; i < p_nSamples; i += BlockSize)
                    {
                    ar2 = cm2;
                    ar1 = cm1;

                    ai2 = sm2;
                    ai1 = sm1;

                    for (j = i, n = 0; n < BlockEnd; j++, n++)
                        {
                        ar0 = w * ar1 - ar2;
                        ar2 = ar1;
                        ar1 = ar0;

                        ai0 = w * ai1 - ai2;
                        ai2 = ai1;
                        ai1 = ai0;

                        k = j + BlockEnd;
                        // Butterfly: t = W·X[k]; X[k] = X[j] − t; X[j] = X[j] + t.
                        tr = ar0 * p_lpRealOut[k] - ai0 * p_lpImagOut[k];
                        ti = ar0 * p_lpImagOut[k] + ai0 * p_lpRealOut[k];

                        p_lpRealOut[k] = p_lpRealOut[j] - tr;
                        p_lpImagOut[k] = p_lpImagOut[j] - ti;

                        p_lpRealOut[j] += tr;
                        p_lpImagOut[j] += ti;
                        }
                    }

                BlockEnd = BlockSize;
                }

            //
            //   Need to normalize if inverse transform...
            //
            if (p_bInverseTransform)
                {
                double denom = (double)p_nSamples;

                for (i = 0; i < p_nSamples; i++)
                    {
                    p_lpRealOut[i] /= denom;
                    p_lpImagOut[i] /= denom;
                    }
                }

            
            }
        




        /// <summary>
        /// Tests whether the value in the p_nX parameter is an even
        /// power of two.
        /// </summary>
        /// <param name="p_nX">The value to test.</param>
        /// <returns>The result of the test.</returns>
        private bool IsPowerOfTwo(uint p_nX)
            {
            // First check for < 2...
            if (p_nX < 2)
                return false;

            // x & (x − 1) clears the lowest set bit, which leaves 0 only for powers of two.
            if ((p_nX & (p_nX - 1)) != 0)
                return false;

            return true;
            }

        private uint NumberOfBitsNeeded(uint p_nSamples)
            {

            // First check for < 2...
            if (p_nSamples < 2)
                return 0;

            int i = 0;

            while (true)
                {
                // Returns the position of the lowest set bit, which is log2 only when the input is
                // a power of two.
                if ((p_nSamples & (1 << i)) != 0)
                    {
                    return (uint)i;
                    }
                i++;
                }
            }

        private uint ReverseBits(uint p_nIndex, uint p_nBits)
            {
            uint i, rev;

            for (i = rev = 0; i < p_nBits; i++)
                {
                rev = (rev << 1) | (p_nIndex & 1);
                p_nIndex >>= 1;
                }

            return rev;
            }

        private double Index_to_frequency(uint p_nBaseFreq, uint p_nSamples, uint p_nIndex)
            {

            if (p_nIndex >= p_nSamples)
                {
                return 0.0;
                }
            else if (p_nIndex <= p_nSamples / 2)
                {
                // Bins up to N/2 are positive frequencies. Higher bins map to negatives; e.g. with
                // N = 8, index 6 gives −0.25 × base.
                return (double)p_nIndex / (double)(p_nSamples) * p_nBaseFreq;
                }

            return -(double)(p_nSamples - p_nIndex) / (double)(p_nSamples) * p_nBaseFreq;

            }

        /// <summary>
        /// Gets the intensity of the frequencyReal and frequencyImaginary sample.
        /// </summary>
        /// <param name="re">The frequency real.</param>
        /// <param name="im">The frequency imaginary</param>
        public double GetFrequencyIntensity(double re, double im)
            {
            return System.Math.Sqrt(re * re + im * im);
            }

        /// <summary>
        /// Gets the squared intensity of the frequencyReal and frequencyImaginary sample.
        /// </summary>
        /// <param name="re">The frequency real.</param>
        /// <param name="im">The frequency imaginary.</param>
        public double mag_sqrd(double re, double im)
            {
            return re * re + im * im;
            }

        /// <summary>
        /// Decibels of the specified frequency sample.
        /// </summary>
        /// <param name="re">The frequency real.</param>
        /// <param name="im">The frequency imaginary.</param>
        public double Decibels(double re, double im)
            {
            // 10·log10 of the squared magnitude equals 20·log10 of the magnitude. A zero bin
            // returns 0 rather than −∞.
            return (re == 0 && im == 0) ? 0 : (10 * System.Math.Log10(mag_sqrd(re, im)));
            }

        public double Amplitude(double re, double im, double len)
            {
            return GetFrequencyIntensity(re, im) / len;
            }

        public double AmplitudeScaled(double re, double im, double len, double scale)
            {
            return (int)(Amplitude(re, im, len)) % scale;
            }
        }
    }
