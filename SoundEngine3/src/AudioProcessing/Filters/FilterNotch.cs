using System;

namespace SoundEngine3.AudioProcessing.Filters
    {

    public class FilterNotch : IFilter
        {
        double y, y1, y2, x0, x1, x2;
        double z1x, b0, b2, b1, a1, a2;

        bool m_hasUpdated;

        double m_Sampling_Frequency;
        double m_CutOff_Frequency;
        double m_BW_Coeff;

        public double Sampling_Frequency
            {
            get { return m_Sampling_Frequency; }
            set { m_Sampling_Frequency = value;
                m_hasUpdated = true;
            }
        }

        public double CutOff_Frequency
            {
            get { return m_CutOff_Frequency; }
            set { m_CutOff_Frequency = value;
                m_hasUpdated = true;
            }
        }

        public double BW_Coeff
            {
            get { return m_BW_Coeff; }
            set { m_BW_Coeff = value;
                m_hasUpdated = true;
            }
        }

        private void Update()
            {
            z1x = Math.Cos(2 * Math.PI * CutOff_Frequency / Sampling_Frequency);
            // The poles sit at radius BW_Coeff and the notch angle (via a1 and a2), and the zeros
            // sit on the unit circle at that same angle (via b1 / b0). Output near
            // CutOff_Frequency is therefore cancelled, and a BW_Coeff closer to 1 gives a narrower
            // notch.
            b0 = ((1 - BW_Coeff) * (1 - BW_Coeff)) / (2 * (Math.Abs(z1x) + 1)) + BW_Coeff;
            b2 = b0;
            b1 = -2 * z1x * b0;
            a1 = -2 * z1x * BW_Coeff;
            a2 = BW_Coeff * BW_Coeff;
            }

        public void Process(double[] input, double[] output)
            {
            int count = input.Length;

            // Out-of-range settings return without writing anything to output.
            if (Sampling_Frequency < 0 || CutOff_Frequency < 0)
                {
                return;
                }

            if (CutOff_Frequency > Sampling_Frequency / 2)
                {
                return;
                }
            if (BW_Coeff <= 0 || BW_Coeff >= 1)
                {
                return;
                }
            if (m_hasUpdated == true)
                {
                Update();
                m_hasUpdated = false;
                }

            for (int x = 0; x < count; x++)
                {
                // x0 still holds the previous sample when y is computed, so the output lags the
                // input by one sample.
                y = b0 * x0 + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
                y2 = y1;
                y1 = y;
                x2 = x1;
                x1 = x0;
                x0 = input[x];

                output[x] = y;
                }
            }

        public void Reset()
            {
            }

        public FilterNotch()
            {
            
            }
        }

    }
