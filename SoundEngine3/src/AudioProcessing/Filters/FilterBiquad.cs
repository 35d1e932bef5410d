/*
 * A mutable struct holding one second-order IIR filter. SetBiquad or the property setters store
 * type, cutoff, Q and gain and call CalcBiquad, which recomputes the five coefficients and flags
 * the change. Process runs the recurrence over a buffer, gliding from the previous coefficients to
 * the new ones across the first buffer after a change. AddVisuals adds a hand-shaped display curve
 * that is not computed from the coefficients. Because this is a struct, each copy has its own
 * delay state, so it must be processed through the same variable each time.
 */
using System;
using System.Collections.Generic;

namespace SoundEngine3.AudioProcessing.Filters
    {

    /// <summary>
    /// Biquad IIR Filter
    /// </summary>
    public struct FilterBiquad : IFilter
        {
        private  BiquadType mType;
        /// <summary>
        /// Feed-forward (a0..a2) and feedback (b1, b2) coefficients, already divided by the leading
        /// denominator term. Process subtracts the b terms.
        /// </summary>
        private double a0;
        private double a1;
        private double a2;
        private double b1;
        private double b2;

        /// <summary>
        /// Coefficients in use at the end of the previous crossfade; Process blends from these
        /// toward the current ones.
        /// </summary>
        private double a0_last;
        private double a1_last;
        private double a2_last;
        private double b1_last;
        private double b2_last;

        private double mFc;
        private double mQ;

        /// <summary>
        /// Gain in dB. Only its absolute value reaches the coefficients through V; its sign picks
        /// the boost or cut branch.
        /// </summary>
        private double peakGain;
        /// <summary>
        /// The two delay states of the recurrence; they persist across calls so consecutive buffers
        /// form one continuous signal.
        /// </summary>
        private double z1;
        private double z2;

        /// <summary>
        /// Only SetBiquad assigns this, and CalcBiquad divides by it.
        /// </summary>
        private double sampleRate;

        /// <summary>
        /// Set by CalcBiquad and cleared by Process after one crossfaded buffer.
        /// </summary>
        bool m_hasUpdated;

        /// <summary>
        /// Values are added with += rather than assigned, so several filters can stack into one
        /// buffer, and the caller clears it. The curve is centred on iFc, found by
        /// SMath.FindNearestIndex from mFc and frequencies, and scaled by height.
        /// </summary>
        public void AddVisuals(double[] buffer, IList<int> frequencies, double height)
            {

            double HEIGHT_H = height * 0.5;

            int iFc = SoundEngine3.SMath.FindNearestIndex((int)mFc, frequencies);

            for (int i = 0; i < buffer.Length; i++)
                {
                // Signed distance in display entries from the cutoff entry; every shape below is a
                // function of n.
                int n = i - iFc;

                // Converts gain to screen units: 6 dB with height 200 gives 6 * 0.1 * 100 = 60.
                // powFactorQ is Q / 10.
                double powFactor = (peakGain * 0.1 * HEIGHT_H);
                double powFactorQ = mQ / 10.0;

                switch (mType)
                    {
                    case BiquadType.Disabled: continue;

                    case BiquadType.Lowpass:
                        {
                        // v rises toward 1 with Q. f0 is nonzero only when v > 0.5 and adds a
                        // resonant bump; f1 is nonzero only when v < 0.5 and moves the roll-off.
                        // For example, Q 0.707 gives v about 0.71, f0 about 0.42 and f1 = 0.
                        double v = Math.Tanh(powFactorQ * Math.PI * 4);
                        double smooth = 0.004;
                        double scaleTx = 150;
                        double addTx = 8.94;
                        double f0 = Math.Max(0, (v * 2) - 1);
                        double f1 = Math.Max(0, 1.0 - (v * 2)) * 0.5;

                        // valT0 and valT1 are mirrored sine-of-exponential terms. Subtracting f0 *
                        // scaleTx from their sum gives zero far from the cutoff on both sides,
                        // with a bump around it.
                        double valT0 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(-(n * smooth) * addTx + 0.4516))) * f0 * scaleTx;
                        double valT1 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(n * smooth * addTx + 0.4516))) * f0 * scaleTx;
                        double multiFF = valT0 + valT1 - (f0 * scaleTx);
                            
                        double addT1 = ((1.0 - smooth) * 400) * f1;

                        // valT3 is zero on the low side and falls roughly with the square of n on
                        // the high side. With f1 = 0 the bend is at n = 0, so n = 100 gives -100 *
                        // 0.004 * 100 = -40; a larger f1 moves the bend to lower n.
                        double valT3 = -((n + addT1) * 1.0 * (1.0 - f1)) * Math.Max(0, (n + addT1) * smooth + f1);
                        

                        double tanhVal = multiFF + valT3;
                        buffer[i] += tanhVal;
                        break;
                        }
                        

                    case BiquadType.Highpass:
                        {
                        double v = Math.Tanh(powFactorQ * Math.PI * 4);
                        double smooth = 0.004;
                        double scaleTx = 150;
                        double addTx = 8.94;
                        double f0 = Math.Max(0, (v * 2) - 1);
                        double f1 = Math.Max(0, 1.0 - (v * 2)) * 0.5;

                        // Same construction as Lowpass with n negated, so the slope falls toward
                        // lower frequencies.
                        double valT0 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(-(-n * smooth) * addTx + 0.4516))) * f0 * scaleTx;
                        double valT1 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(-n * smooth * addTx + 0.4516))) * f0 * scaleTx;
                        double multiFF = valT0 + valT1 - (f0 * scaleTx);

                        double addT1 = ((1.0 - smooth) * 400) * f1;

                        double valT3 = -((-n + addT1) * 1.0 * (1.0 - f1)) * Math.Max(0, (-n + addT1) * smooth + f1);


                        double tanhVal = multiFF + valT3;
                        buffer[i] += tanhVal;

                        break;
                        }

                    case BiquadType.Bandpass:
                        {
                        // The dip is -tanh(n * powFactorQ / 10)^2 * 0.7 * height. It is zero at
                        // the centre and nears -0.7 * height on both sides; a larger Q narrows the
                        // zero region.
                        double heightThis = HEIGHT_H * 1.4;

                        const double FIGHT_POINT = 10;
                        double helper = Math.Tanh((n / FIGHT_POINT) * powFactorQ);

                        buffer[i] += -(helper * helper) * heightThis;
                        
                        break;
                        }

                    case BiquadType.Notch:
                        {
                        double heightThis = HEIGHT_H;

                        // At n = 0, helper is -pi/2, so the curve bottoms out at -height. It
                        // returns to 0 when |n| reaches 2 / powFactorQ, which is 20 entries for Q
                        // 1, because the clamps hold the sine at +1 beyond that.
                        double helper = (n * powFactorQ * Math.PI * 0.5) - (Math.PI * 0.5);
                        

                        buffer[i] += (Math.Sin(Math.Min(Math.PI * 0.5, Math.Max(-Math.PI * 1.5, helper))) * heightThis) - heightThis;
                         
                        break;
                        }

                    case BiquadType.Peak:
                        {
                        // Uses the same mirrored-bump construction as Lowpass with height
                        // powFactor, so a negative gain draws a dip. A larger Q makes the
                        // exponentials change faster and the bump narrower.
                        double heightThis = powFactor;
                        double smooth = 0.1;

                        double q = powFactorQ * 4.0 + 0.01;
                        double v0 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(-(-n * smooth) * q + 0.4516))) * heightThis;
                        double v1 = Math.Sin(Math.Min(Math.PI * 0.5, Math.Exp(-n * smooth * q + 0.4516))) * heightThis;
                        double fin = v0 + v1 - heightThis;
                        

                        buffer[i] += fin;
                        break;
                        }


                    case BiquadType.Lowshelf:
                        {
                        // A sine step from powFactor on the low side to 0 on the high side,
                        // passing powFactor / 2 at the cutoff. The argument -n * 0.03 hits the
                        // clamps at |n| of about 52 entries.
                        double heightThis = powFactor * 0.5;
                        double smooth = 0.1;
                        double addT = 0.3;

                        double fin = Math.Sin(Math.Min(Math.PI * 0.5, Math.Max(-Math.PI * 0.5, -n * addT * smooth))) * heightThis + heightThis;


                        buffer[i] += fin;
                        break;
                        }

                    case BiquadType.Highshelf:
                        {
                        double heightThis = powFactor * 0.5;
                        double smooth = 0.1;
                        double addT = 0.3;

                        // Mirror of Lowshelf: 0 below the cutoff and powFactor above it.
                        double mcr = Math.Max(-Math.PI * 0.5, n * addT * smooth);
                        double fin = Math.Sin(Math.Min(Math.PI * 0.5, mcr)) * heightThis + heightThis;


                        buffer[i] += fin;
                        break;
                        }

                    }
                }

            }


        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public BiquadType Type
            {
            get { return mType; }
            // Each setter recomputes coefficients at once, so the next Process call crossfades to
            // them.
            set
                {
                    mType = value;
                    CalcBiquad();
                }
            }


        /// <summary>
        /// Gets or sets the q (resonance).
        /// </summary>
        /// <value>
        /// The q.
        /// </value>
        public double Q
            {
            get { return mQ; }
            set {
                    mQ = value;
                    CalcBiquad();
                }
            }

        /// <summary>
        /// Gets or sets the center frequency.
        /// </summary>
        /// <value>
        /// The fc.
        /// </value>
        public double Fc
            {
            get { return mFc; }
            set {
                mFc = value;
                CalcBiquad();
                }
            }


        /// <summary>
        /// Gets or sets the peak gain in dB. Applicable to Peak, Lowshelf and Highshelf filters.
        /// </summary>
        /// <value>
        /// The peak gain.
        /// </value>
        public double PeakGain
            {
            get { return peakGain; }
            set
                {
                    peakGain = value;
                    CalcBiquad();
                }
            }

        /// <summary>
        /// Sets the biquad.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fc">The fc.</param>
        /// <param name="q">The q.</param>
        /// <param name="peakGainDB">The peak gain db.</param>
        /// <param name="sampleRate">The sample rate.</param>
        public void SetBiquad(BiquadType type, double fc, double q, double peakGainDB, double sampleRate)
            {
            mType = type;
            // The floor keeps K / Q in CalcBiquad finite.
            mQ = Math.Max(0.01, q);
            mFc = fc;
            this.sampleRate = sampleRate;
            // Above (sampleRate - 500) / 2 the cutoff is pulled down to 500 Hz below half the
            // sample rate. At 44100 Hz, any fc above 21800 becomes 21550, which keeps K away from
            // its pole at half the sample rate.
            if (fc * 2 + 500 > sampleRate)
                {
                mFc = sampleRate * 0.5 - 500;
                }
            // Assigned through the property last, so CalcBiquad runs with every other field
            // already set.
            PeakGain = peakGainDB;
            }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
            {
            // Sets the coefficients and their previous copies to pass-through and clears the delay
            // state. The Fc and Q setters then recompute the coefficients from the current
            // sampleRate. peakGain is written to the field directly, so it triggers no further
            // recompute.
            mType = BiquadType.Lowpass;
            a0 = 1.0;
            a0_last = 1.0;
            a1 = a2 = b1 = b2 = 0.0;
            a1_last = a2_last = b1_last = b2_last = 0.0;
            this.Fc = 0.5;
            this.Q = 0.707;
            this.peakGain = 0.0;
            z1 = z2 = 0.0;
            }

        /// <summary>
        /// Calculates the actual biquad values.
        /// </summary>
        private void CalcBiquad()
            {
            double norm;
            // V is the linear gain for |peakGain| dB: 6 dB gives about 2.0. K is the prewarped
            // frequency tan(pi * Fc / sampleRate): 1000 Hz at 44100 Hz gives about 0.0714.
            double V = Math.Pow(10, Math.Abs(peakGain) / 20);
            double K = Math.Tan(Math.PI * Fc / sampleRate);
            switch (this.mType)
                {
                case BiquadType.Lowpass:
                    // norm divides by the leading denominator term, so the recurrence in Process
                    // needs no output coefficient.
                    norm = 1 / (1 + K / Q + K * K);
                    a0 = K * K * norm;
                    a1 = 2 * a0;
                    a2 = a0;
                    b1 = 2 * (K * K - 1) * norm;
                    b2 = (1 - K / Q + K * K) * norm;
                    break;

                case BiquadType.Highpass:
                    norm = 1 / (1 + K / Q + K * K);
                    a0 = 1 * norm;
                    a1 = -2 * a0;
                    a2 = a0;
                    b1 = 2 * (K * K - 1) * norm;
                    b2 = (1 - K / Q + K * K) * norm;
                    break;

                case BiquadType.Bandpass:
                    norm = 1 / (1 + K / Q + K * K);
                    a0 = K / Q * norm;
                    a1 = 0;
                    a2 = -a0;
                    b1 = 2 * (K * K - 1) * norm;
                    b2 = (1 - K / Q + K * K) * norm;
                    break;

                case BiquadType.Notch:
                    norm = 1 / (1 + K / Q + K * K);
                    a0 = (1 + K * K) * norm;
                    a1 = 2 * (K * K - 1) * norm;
                    a2 = a0;
                    b1 = a1;
                    b2 = (1 - K / Q + K * K) * norm;
                    break;

                case BiquadType.Peak:
                    {
                    // Boost and cut swap numerator and denominator, so a cut of -g dB is the exact
                    // inverse of a boost of +g dB.
                    if(peakGain >= 0)
                        {
                        norm = 1 / (1 + 1 / Q * K + K * K);
                        a0 = (1 + V / Q * K + K * K) * norm;
                        a1 = 2 * (K * K - 1) * norm;
                        a2 = (1 - V / Q * K + K * K) * norm;
                        b1 = a1;
                        b2 = (1 - 1 / Q * K + K * K) * norm;
                        }
                    else
                        {
                        norm = 1 / (1 + V / Q * K + K * K);
                        a0 = (1 + 1 / Q * K + K * K) * norm;
                        a1 = 2 * (K * K - 1) * norm;
                        a2 = (1 - 1 / Q * K + K * K) * norm;
                        b1 = a1;
                        b2 = (1 - V / Q * K + K * K) * norm;
                        }
                    break;
                    }

                case BiquadType.Lowshelf:
                    {
                    // Same boost/cut swap as Peak. The shelves ignore Q and use a fixed sqrt(2)
                    // term instead.
                    if(peakGain >= 0)
                        {
                        norm = 1 / (1 + Math.Sqrt(2) * K + K * K);
                        a0 = (1 + Math.Sqrt(2 * V) * K + V * K * K) * norm;
                        a1 = 2 * (V * K * K - 1) * norm;
                        a2 = (1 - Math.Sqrt(2 * V) * K + V * K * K) * norm;
                        b1 = 2 * (K * K - 1) * norm;
                        b2 = (1 - Math.Sqrt(2) * K + K * K) * norm;
                        }
                    else
                        {
                        norm = 1 / (1 + Math.Sqrt(2 * V) * K + V * K * K);
                        a0 = (1 + Math.Sqrt(2) * K + K * K) * norm;
                        a1 = 2 * (K * K - 1) * norm;
                        a2 = (1 - Math.Sqrt(2) * K + K * K) * norm;
                        b1 = 2 * (V * K * K - 1) * norm;
                        b2 = (1 - Math.Sqrt(2 * V) * K + V * K * K) * norm;
                        }
                    break;
                    }

                case BiquadType.Highshelf:
                    {
                    if(peakGain >= 0)
                        {
                        norm = 1 / (1 + Math.Sqrt(2) * K + K * K);
                        a0 = (V + Math.Sqrt(2 * V) * K + K * K) * norm;
                        a1 = 2 * (K * K - V) * norm;
                        a2 = (V - Math.Sqrt(2 * V) * K + K * K) * norm;
                        b1 = 2 * (K * K - 1) * norm;
                        b2 = (1 - Math.Sqrt(2) * K + K * K) * norm;
                        }
                    else
                        {
                        norm = 1 / (V + Math.Sqrt(2 * V) * K + K * K);
                        a0 = (1 + Math.Sqrt(2) * K + K * K) * norm;
                        a1 = 2 * (K * K - 1) * norm;
                        a2 = (1 - Math.Sqrt(2) * K + K * K) * norm;
                        b1 = 2 * (K * K - V) * norm;
                        b2 = (V - Math.Sqrt(2 * V) * K + K * K) * norm;
                        }
                    break;
                    }
                }

            m_hasUpdated = true;
            }

        private double Lerp(double a, double b, double p)
            {
            // Returns b at p = 0 and approaches a as p nears 1. Process passes the previous
            // coefficient as b, so the glide starts at the old value.
            return b + (a - b) * p;
            }

        public void Process(double[] input, double[] output)
            {
            // The disabled path copies output.Length elements, and skips the copy when input and
            // output are the same array.
            if(Type == BiquadType.Disabled)
                {
                if(input == output) return;
                Array.Copy(input, output, output.Length);
                return;
                }
            
            

            // output must hold at least input.Length elements. Input and output may be the same
            // array, since each sample is read before its output is written.
            int count = input.Length;
            if (m_hasUpdated == true)
                {
                for (int x = 0; x < count; x++)
                    {
                    // n runs from 0 to (count - 1) / count; for count 4 that is 0, 0.25, 0.5,
                    // 0.75. The new coefficients are reached fully only from the next buffer.
                    double n = (1.0 / count) * x;

                    double value = input[x];
                    // Transposed direct form II: the output is a0 * x + z1, then both states are
                    // updated from this input and this output.
                    double temp = value * Lerp(a0, a0_last, n) + z1;
                    z1 = value * Lerp(a1, a1_last, n) + z2 - Lerp(b1, b1_last, n) * temp;
                    z2 = value * Lerp(a2, a2_last, n) - Lerp(b2, b2_last, n) * temp;

                    output[x] = temp;

                    }

                // Records the coefficients just reached, so the next change glides from them.
                a0_last = a0;
                a1_last = a1;
                a2_last = a2;
                b1_last = b1;
                b2_last = b2;

                m_hasUpdated = false;
                }
            else
                {
                // No change since the last buffer, so the same recurrence runs with fixed
                // coefficients.
                for (int x = 0; x < count; x++)
                    {

                    double value = input[x];
                    double temp = value * a0 + z1;
                    z1 = value * a1 + z2 - b1 * temp;
                    z2 = value * a2 - b2 * temp;

                    output[x] = temp;

                    }
                }

            }
        
        public void Reset()
            {
            }
        }
    }
