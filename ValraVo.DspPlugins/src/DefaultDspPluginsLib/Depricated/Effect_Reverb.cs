/*
 * Stereo reverb built from eight parallel feedback comb filters per side feeding four series
 * allpass filters per side, each a circular buffer of fixed length; every right-side buffer is 23
 * samples longer than its left match. Properties store the raw value plus a scaled copy, and
 * Update turns the scaled copies into comb feedback, damping and wet mix weights. Process then
 * runs the network sample by sample into the output arrays. Setup sets all properties and calls
 * Update, while setting a property alone changes nothing audible until Update runs. Mode 1 freezes
 * the tail by feeding no new input and looping with feedback 1.
 */
using System;

namespace DefaultDspPluginsLib.Depricated
{
    public class Effect_Reverb
    {
        /// <summary>
        /// Feedback comb filter over a circular buffer, with a one-pole lowpass (filterstore) in
        /// the feedback path; buffer and bufsize come from setbuffer, and bufidx starts at 0.
        /// </summary>
        public struct comb
        {
            public double feedback;
            public double filterstore;
            public double damp1;
            public double damp2;
            public double[] buffer;
            public int bufsize;
            public int bufidx;

            /// <summary>
            /// Stores a reference to the caller's array rather than a copy, so the outer class owns
            /// the storage; size must not exceed buf.Length.
            /// </summary>
            public void setbuffer(double[] buf, int size)
            {
                buffer = buf; bufsize = size;
            }

            public void mute()
            {
                for (int i = 0; i < bufsize; i++)
                    buffer[i] = 0;
            }


            /// <summary>
            /// damp1 weights the previous filter state and damp2 the new sample, so 0 passes the
            /// delayed sample straight through, while 0.4 gives filterstore = 0.6*output +
            /// 0.4*filterstore.
            /// </summary>
            public void setdamp(double val)
            {
                damp1 = val;
                damp2 = 1 - val;
            }

            public double getdamp()
            {
                return damp1;
            }

            public void setfeedback(double val)
            {
                feedback = val;
            }

            public double getfeedback()
            {
                return feedback;
            }

            /// <summary>
            /// Returns the sample written bufsize calls ago, stores the input plus the lowpassed
            /// delayed sample times feedback, and advances the index with wraparound; input is
            /// passed by ref but left unchanged.
            /// </summary>
            public double process(ref double input)
            {
                double output = buffer[bufidx];

                //            tremendously important to make it sound any good at all
                //          (it was digging down till it reached some magnificently low
                //        value where it would go very-very-very erratic, accordingly
                //      it would loop up and down causing a lot of trouble)
                if ((output < (0.0000001)) && (output > (-(0.0000001))))
                {
                    output = 0;
                }

                // Example with damp1 0.2, damp2 0.8, output 1 and filterstore 0.5: the new
                // filterstore is 0.8 + 0.1 = 0.9.
                filterstore = (output * (damp2)) + (filterstore * (damp1));

                if ((filterstore < (0.0000001)) && (filterstore > (-(0.0000001))))
                {
                    filterstore = 0;
                }

                buffer[bufidx] = input + (filterstore * feedback);

                if (++bufidx >= bufsize) bufidx = 0;

                return output;
            }


            /// <summary>
            /// Flushes every stored value with magnitude below 1e-7 to zero across the whole array,
            /// not only the first bufsize entries.
            /// </summary>
            public void cleanAudio()
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if ((buffer[i] < (0.0000001)) && (buffer[i] > -(0.0000001)))
                    {
                        buffer[i] = 0;
                    }
                }
            }

            /// <summary>
            /// Zeroes the whole array but leaves bufidx and filterstore as they are.
            /// </summary>
            public void clear()
            {
                Array.Clear(this.buffer, 0, this.buffer.Length);
            }

        };

        /// <summary>
        /// Allpass stage over a circular buffer; unlike comb.process, its process rewrites its
        /// argument in place, so repeated calls on one variable run the stages in series.
        /// </summary>
        public struct allpass
        {
            public double feedback;
            public double[] buffer;
            public int bufsize;
            public int bufidx;

            public void setbuffer(double[] buf, int size)
            {
                buffer = buf; bufsize = size;
            }

            public void mute()
            {
                for (int i = 0; i < bufsize; i++)
                    buffer[i] = 0;
            }

            public void setfeedback(double val)
            {
                feedback = val;
            }

            public double getfeedback()
            {
                return feedback;
            }

            /// <summary>
            /// Output is bufout - input and the buffer stores input + bufout*feedback; e.g. input
            /// 1, bufout 0.5 and feedback 0.5 store 1.25 and turn input into -0.5.
            /// </summary>
            public void process(ref double input)
            {
                double bufout = buffer[bufidx];

                //            tremendously important to make it sound any good at all
                //          (it was digging down till it reached some magnificently low
                //        value where it would go very-very-very erratic, accordingly
                //      it would loop up and down causing a lot of trouble)
                if ((bufout < (0.0000001)) && (bufout > (-(0.0000001))))
                {
                    bufout = 0;
                }


                var output = -input + bufout;
                buffer[bufidx] = input + (bufout * feedback);

                if (++bufidx >= bufsize) bufidx = 0;
                input = output;
            }


            public void cleanAudio()
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if ((buffer[i] < (0.0000001)) && (buffer[i] > -(0.0000001)))
                    {
                        buffer[i] = 0;
                    }
                }
            }

            public void clear()
            {
                Array.Clear(this.buffer, 0, this.buffer.Length);
            }
        };

        /// <summary>
        /// Applies all six settings through their property setters, which scale them, then calls
        /// Update; a Mode outside 0..1 throws before Update runs, and the earlier properties stay
        /// changed.
        /// </summary>
        internal void Setup(double roomsSize, double damp, double wet, double dry, double width, int mode)
        {
            RoomsSize = roomsSize;
            Damp = damp;
            Wet = wet;
            Dry = dry;
            Width = width;
            Mode = mode;

            Update();
        }

        /// <summary>
        /// Number of comb and allpass stages per side; combL, combR, allpassL and allpassR are
        /// sized by these.
        /// </summary>
        const int numcombs = 8;
        const int numallpasses = 4;

        /// <summary>
        /// Threshold compared against mode: 0 runs normally and 1, the only other value Mode
        /// accepts, freezes.
        /// </summary>
        const double freezemode = 0.5;
        const int stereospread = 23;

        const int combtuningL1 = 1116;
        const int combtuningR1 = 1139;
        const int combtuningL2 = 1188;
        const int combtuningR2 = 1211;
        const int combtuningL3 = 1277;
        const int combtuningR3 = 1300;
        const int combtuningL4 = 1356;
        const int combtuningR4 = 1379;
        const int combtuningL5 = 1422;
        const int combtuningR5 = 1445;
        const int combtuningL6 = 1491;
        const int combtuningR6 = 1514;
        const int combtuningL7 = 1557;
        const int combtuningR7 = 1580;
        const int combtuningL8 = 1617;
        const int combtuningR8 = 1640;
        const int allpasstuningL1 = 556;
        const int allpasstuningR1 = 579;
        const int allpasstuningL2 = 441;
        const int allpasstuningR2 = 464;
        const int allpasstuningL3 = 341;
        const int allpasstuningR3 = 364;
        const int allpasstuningL4 = 225;
        const int allpasstuningR4 = 248;

        /// <summary>
        /// One array per stage, sized to its tuning, so each stage's delay in samples equals its
        /// buffer length.
        /// </summary>
        double[] bufcombL1 = new double[combtuningL1];
        double[] bufcombR1 = new double[combtuningR1];
        double[] bufcombL2 = new double[combtuningL2];
        double[] bufcombR2 = new double[combtuningR2];
        double[] bufcombL3 = new double[combtuningL3];
        double[] bufcombR3 = new double[combtuningR3];
        double[] bufcombL4 = new double[combtuningL4];
        double[] bufcombR4 = new double[combtuningR4];
        double[] bufcombL5 = new double[combtuningL5];
        double[] bufcombR5 = new double[combtuningR5];
        double[] bufcombL6 = new double[combtuningL6];
        double[] bufcombR6 = new double[combtuningR6];
        double[] bufcombL7 = new double[combtuningL7];
        double[] bufcombR7 = new double[combtuningR7];
        double[] bufcombL8 = new double[combtuningL8];
        double[] bufcombR8 = new double[combtuningR8];
        double[] bufallpassL1 = new double[allpasstuningL1];
        double[] bufallpassR1 = new double[allpasstuningR1];
        double[] bufallpassL2 = new double[allpasstuningL2];
        double[] bufallpassR2 = new double[allpasstuningR2];
        double[] bufallpassL3 = new double[allpasstuningL3];
        double[] bufallpassR3 = new double[allpasstuningR3];
        double[] bufallpassL4 = new double[allpasstuningL4];
        double[] bufallpassR4 = new double[allpasstuningR4];

        /// <summary>
        /// A single filter instance, applied to the left output and then the right in the stereo
        /// path of Process.
        /// </summary>
        private SoundEngine3.AudioProcessing.Filters.IFilter smoother = new SoundEngine3.AudioProcessing.Filters.FilterDCBlocker(2000);

        /// <summary>
        /// Field initializers, including combL, combR, allpassL and allpassR declared further down,
        /// run before this body, so the arrays exist here. Calling setbuffer on an indexed struct
        /// array element changes the stored element itself; copying the element to a local first
        /// would set up only the copy.
        /// </summary>
        public Effect_Reverb()
        {
            //initialize the big ugly reverb data structures
            combL[0].setbuffer(bufcombL1, combtuningL1);
            combR[0].setbuffer(bufcombR1, combtuningR1);
            combL[1].setbuffer(bufcombL2, combtuningL2);
            combR[1].setbuffer(bufcombR2, combtuningR2);
            combL[2].setbuffer(bufcombL3, combtuningL3);
            combR[2].setbuffer(bufcombR3, combtuningR3);
            combL[3].setbuffer(bufcombL4, combtuningL4);
            combR[3].setbuffer(bufcombR4, combtuningR4);
            combL[4].setbuffer(bufcombL5, combtuningL5);
            combR[4].setbuffer(bufcombR5, combtuningR5);
            combL[5].setbuffer(bufcombL6, combtuningL6);
            combR[5].setbuffer(bufcombR6, combtuningR6);
            combL[6].setbuffer(bufcombL7, combtuningL7);
            combR[6].setbuffer(bufcombR7, combtuningR7);
            combL[7].setbuffer(bufcombL8, combtuningL8);
            combR[7].setbuffer(bufcombR8, combtuningR8);
            allpassL[0].setbuffer(bufallpassL1, allpasstuningL1);
            allpassR[0].setbuffer(bufallpassR1, allpasstuningR1);
            allpassL[1].setbuffer(bufallpassL2, allpasstuningL2);
            allpassR[1].setbuffer(bufallpassR2, allpasstuningR2);
            allpassL[2].setbuffer(bufallpassL3, allpasstuningL3);
            allpassR[2].setbuffer(bufallpassR3, allpasstuningR3);
            allpassL[3].setbuffer(bufallpassL4, allpasstuningL4);
            allpassR[3].setbuffer(bufallpassR4, allpasstuningR4);

            //        sets all initial allpass feedback gains

            allpassL[0].setfeedback(0.5);
            allpassR[0].setfeedback(0.5);
            allpassL[1].setfeedback(0.5);
            allpassR[1].setfeedback(0.5);
            allpassL[2].setfeedback(0.5);
            allpassR[2].setfeedback(0.5);
            allpassL[3].setfeedback(0.5);
            allpassR[3].setfeedback(0.5);
        }

        /// <summary>
        /// Does nothing while frozen, so the held tail survives; otherwise it zeroes every comb and
        /// allpass buffer but leaves filterstore and bufidx.
        /// </summary>
        public void Mute()
        {
            if (Mode >= freezemode) return;

            //        clear all comb values and overall buffers bus
            for (int ch = 0; ch < numcombs; ch++)
            {
                combL[ch].mute();
                combR[ch].mute();
            }

            for (int ch = 0; ch < numallpasses; ch++)
            {
                allpassL[ch].mute();
                allpassR[ch].mute();
            }
        }

        /// <summary>
        /// fixedgain scales the input fed to the combs, the scale and offset values map property
        /// values to internal ones, and muted is the input gain while frozen.
        /// </summary>
        const double fixedgain = 0.015;
        const double scalewet = 3.0;
        const double scaledry = 2.0;
        const double scaledamp = 0.4;
        const double scaleroom = 0.28;
        const double offsetroom = 0.7;
        const double muted = 0;

        double gain;

        //        updates the effect parameters continiously
        //      dealing with in-effect variables
        public void Update()
        {
            // Width splits wet between the own and the opposite side: width 1 gives wet1 = wet and
            // wet2 = 0, while width 0 gives wet1 = wet2 = wet/2.
            wet1 = wet * (width * .5f + .5f);
            wet2 = wet * ((1f - width) * .5f);

            // if mode >= 0.5 then freeze the reverb

            if (mode >= freezemode)
            {
                // Frozen: feedback 1 and no damping keep the buffer contents circulating, and gain
                // 0 stops new input from entering.
                roomsize1 = 1f;
                damp1 = 0f;
                gain = muted;
            }
            else
            {
                roomsize1 = roomsize;
                damp1 = damp;
                gain = fixedgain;
            }

            for (int i = 0; i < numcombs; i++)
            {
                combL[i].setfeedback(roomsize1);
                combR[i].setfeedback(roomsize1);
            }

            for (int i = 0; i < numcombs; i++)
            {
                combL[i].setdamp(damp1);
                combR[i].setdamp(damp1);
            }
        }

        /// <summary>
        /// roomsize, damp, wet and dry are the scaled copies set by the properties, while roomsize1
        /// and damp1 hold what Update last chose.
        /// </summary>
        double roomsize;
        double roomsize1;
        double damp;
        double damp1;
        double wet;
        double wet1;
        double wet2;
        double dry;
        double width;
        double mode;

        double mRoomsSize;
        double mDamp;
        double mWet;
        double mDry;
        double mWidth;
        int mMode;

        public double RoomsSize
        {
            get
            {
                return mRoomsSize;
            }
            set
            {
                mRoomsSize = value;
                // Maps 0..1 onto comb feedback 0.7..0.98; e.g. 0.5 gives 0.84.
                roomsize = value * scaleroom + offsetroom;
            }
        }

        public double Damp
        {
            get
            {
                return mDamp;
            }
            set
            {
                mDamp = value;
                // Example: 0.5 gives damp 0.2, so filterstore keeps 20% of its old value per
                // sample when not frozen.
                damp = value * scaledamp;
            }
        }

        public double Wet
        {
            get
            {
                return mWet;
            }
            set
            {
                mWet = value;
                wet = value * scalewet;
            }
        }

        public double Dry
        {
            get
            {
                return mDry;
            }
            set
            {
                mDry = value;
                dry = value * scaledry;
            }
        }

        public double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
                width = value;
            }
        }

        public int Mode
        {
            get
            {
                return mMode;
            }
            set
            {
                // Only 0 and 1 are accepted; any other value throws without changing mMode or
                // mode.
                if (value < 0 || value > 1)
                    throw new IndexOutOfRangeException("Mode can only be 0 or 1.");
                mMode = value;
                mode = value;
            }
        }

        private comb[] combL = new comb[numcombs];
        private comb[] combR = new comb[numcombs];
        private allpass[] allpassL = new allpass[numallpasses];
        private allpass[] allpassR = new allpass[numallpasses];

        public void ClearReverb()
        {
            // Zeroes every buffer, even while frozen, unlike Mute, and leaves filterstore and
            // bufidx unchanged.
            combL[0].clear(); combL[0].clear();
            combR[0].clear();
            combL[1].clear();
            combR[1].clear();
            combL[2].clear();
            combR[2].clear();
            combL[3].clear();
            combR[3].clear();
            combL[4].clear();
            combR[4].clear();
            combL[5].clear();
            combR[5].clear();
            combL[6].clear();
            combR[6].clear();
            combL[7].clear();
            combR[7].clear();
            allpassL[0].clear();
            allpassR[0].clear();
            allpassL[1].clear();
            allpassR[1].clear();
            allpassL[2].clear();
            allpassR[2].clear();
            allpassL[3].clear();
            allpassR[3].clear();
        }

        /// <summary>
        /// data.channels selects stereo (2) or left-only processing for data.Length samples, so the
        /// input and output arrays must hold at least that many.
        /// </summary>
        public void Process(ref PrireNex.DefaultDspPlugins.Effects.Reverb.ReverbData data, double[] wav_in_left, double[] wav_in_right, double[] wav_out_left, double[] wav_out_right)
        {
            double inAccL;
            double inAccR;
            double outAccL;
            double outAccR;
            double input;


            if (data.channels == 2)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    double leftInput = wav_in_left[i];
                    double rightInput = wav_in_right[i];

                    outAccL = outAccR = 0;
                    // Both sides get the same mono sum scaled by gain, e.g. 0.5 + 0.3 at gain
                    // 0.015 feeds 0.012 into every comb; stereo difference comes only from the
                    // differing buffer lengths and the wet1/wet2 cross mix.
                    input = (leftInput + rightInput) * gain;

                    for (int j = 0; j < numcombs; j++) // accumulate the comb filters in parallel
                    {
                        outAccL += combL[j].process(ref input);
                        outAccR += combR[j].process(ref input);
                    }

                    for (int j = 0; j < numallpasses; j++) // feed through allpasses in series
                    {
                        allpassL[j].process(ref outAccL);
                        allpassR[j].process(ref outAccR);
                    }

                    // Calculate output REPLACING anything already there
                    wav_out_left[i] = outAccL * wet1 + outAccR * wet2 + leftInput * dry;
                    wav_out_right[i] = outAccR * wet1 + outAccL * wet2 + rightInput * dry; ;
                }

                // Runs once after the whole block, on the complete output arrays.
                smoother.Process(wav_out_left, wav_out_left);
                smoother.Process(wav_out_right, wav_out_right);
            }
            else
            {
                // Left-only path: outAccR stays 0, so the wet2 term adds nothing; the right arrays
                // are not touched, and the smoother is not applied.
                for (int i = 0; i < data.Length; i++)
                {
                    double leftInput = wav_in_left[i];
                    outAccL = outAccR = 0;
                    input = leftInput * gain;

                    for (int j = 0; j < numcombs; j++) // accumulate the comb filters in parallel
                    {
                        outAccL += combL[j].process(ref input);
                    }

                    for (int j = 0; j < numallpasses; j++) // feed through allpasses in series
                    {
                        allpassL[j].process(ref outAccL);
                    }

                    // Calculate output REPLACING anything already there
                    wav_out_left[i] = outAccL * wet1 + outAccR * wet2 + leftInput * dry;
                }
            }
        }

    }
}
