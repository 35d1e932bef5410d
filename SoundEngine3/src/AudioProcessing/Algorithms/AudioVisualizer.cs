/*
 * Turns a block of samples into per-bin magnitudes for display. Process runs the FFT over twice
 * Resolution samples into the real and imaginary buffers, divides each bin's magnitude by half of
 * Resolution, clamps it to 0..1 and stores it in VisualizationData. The two helpers then map a
 * frequency in hertz to a bin index, and a bin index to a horizontal position.
 */
using System;

namespace SoundEngine3.AudioProcessing.Algorithms
    {
    /// <summary>
    /// Audio calculator with FFT
    /// </summary>
    public class AudioVisualizer
        {
        public int Resolution { get; private set; }

        public double[] VisualizationData { get; private set; }

        /// <summary>
        /// Real and imaginary FFT output, both sized 2 * Resolution so they match the sample count
        /// handed to the transform.
        /// </summary>
        double[] fout;
        double[] foutimg;


        double[] fdraw;

        FFT m_fft = new FFT();
        int resolution_2;

        public AudioVisualizer(int resolution)
            {
            Resolution = resolution;
            fout = new double[resolution * 2];
            foutimg = new double[resolution * 2];
            VisualizationData = new double[resolution];
            resolution_2 = resolution / 2;
            }

        /// <summary>
        /// Processes the specified left.
        /// </summary>
        /// <param name="left">The left.</param>
        public void Process(double[] left)
            {
            
            int resolution = Resolution;

            double[] heights = VisualizationData;

            // At most 2 * Resolution samples are used; shorter input is zero-padded here.
            uint count = (uint)(Resolution * 2);
            if (left.Length < count)
            {
                double[] padded = new double[count];
                Array.Copy(left, padded, left.Length);
                left = padded;
            }

            // A null imaginary input makes the transform treat the samples as purely real.
            m_fft.fft_double(count,
                            false,
                            left,
                            null,
                            fout,
                            foutimg);
            
            {
                double re, im;

                // Bins 0 and Resolution - 1 are skipped, so those entries keep whatever they held,
                // which is zero from construction.
                for (int i = 1; i < resolution - 1; i++)
                {
                    re = fout[i];
                    im = foutimg[i];
                    // The magnitude is divided by Resolution / 2: with Resolution 512, a bin
                    // magnitude of 128 gives 0.5, and anything above 1 is clamped to 1.
                    double amplitude = m_fft.Amplitude(re, im, resolution_2);
                    if (amplitude > 1) amplitude = 1;
                    if (amplitude < 0) amplitude = 0;

                    heights[i] = amplitude;
                }
            }
            }




        public int GetFrequencyIndex(int frequency)
            {
            if (VisualizationData != null)
                {
                for (int y = 0; y < VisualizationData.Length; y++)
                    {
                    // Assumes 44100 Hz. With 512 entries each step is about 43.1 Hz, so 1000 Hz
                    // gives index 24. Frequencies above the last step return 0.
                    double fre = (y * 44100.0) / (VisualizationData.Length * 2);
                    if (frequency < fre)
                        {
                        return y;
                        }
                    }
                }
            return 0;
            } 

        public double GetFrequencyVisualPosition(int index, double width)
            {
            if (VisualizationData != null)
                {
                // Spacing is linear: a width of 1024 over 512 entries puts index 24 at position
                // 48.
                return (width / VisualizationData.Length) * index;
                }
            return 0.0;
            }

        }
    }
