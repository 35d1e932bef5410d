/*
 * Three-band equalizer holding one FilterEQFast per channel. The band and frequency properties
 * store the value and push it to every filter at once. SetOutputChannels rebuilds or resets the
 * filters and re-applies the stored values. Update calls it first so the setters that follow reach
 * the current filters, and Process runs each channel through its own filter.
 */
using System;
using SoundEngine3.AudioProcessing.Filters;

namespace DefaultDspPluginsLib.Depricated
{
    public class Effect_Equalizer2
    {
        double mBand1 = 1;
        double mBand2 = 1;
        double mBand3 = 1;
        FilterEQFast[] mEQ;
        int mEQCount;
        double mLowFrequency;
        double mHighFrequency;
        int mSampleRate;

        public double Band1 { get { return mBand1; } set { mBand1 = value; foreach (var m in mEQ) m.low_volyme = value; } }
        public double Band2 { get { return mBand2; } set { mBand2 = value; foreach (var m in mEQ) m.mid_volyme = value; } }
        public double Band3 { get { return mBand3; } set { mBand3 = value; foreach (var m in mEQ) m.hi_volyme = value; } }
        public double LowFrequency { get { return mLowFrequency; } set { mLowFrequency = value; foreach (var m in mEQ) { m.Frequency = value; m.Init(); } } }
        /// <summary>
        /// HighFrequency is applied to the filter's Q property, and both frequency setters re-run
        /// Init so the change takes effect.
        /// </summary>
        public double HighFrequency { get { return mHighFrequency; } set { mHighFrequency = value; foreach (var m in mEQ) { m.Q = value; m.Init(); } } }

        public Effect_Equalizer2()
        {
            mEQCount = 1;
            mEQ = new FilterEQFast[1];
            mEQ[0] = new FilterEQFast();
        }

        public void SetOutputChannels(int channels, int sampleRate)
        {
            // Only a change of channel count or sample rate triggers the rebuild, so repeated
            // calls with the same values leave filter state alone.
            if (mEQCount != channels || mSampleRate != sampleRate)
            {
                channels = Math.Max(1, channels);
                // The array only grows. When fewer channels are asked for, the extra filters stay
                // and are reset and configured along with the rest.
                if (mEQ.Length < channels)
                {
                    mEQ = new FilterEQFast[channels];
                    for (int i = 0; i < mEQ.Length; i++)
                        mEQ[i] = new FilterEQFast();
                }
                mEQCount = channels;
                mSampleRate = sampleRate;

                foreach (var m in mEQ)
                {
                    // Reset clears filter state before the stored settings are re-applied, so
                    // nothing from the old rate carries over.
                    m.Reset();
                    m.SampleRate = sampleRate;
                    m.low_volyme = mBand1;
                    m.mid_volyme = mBand2;
                    m.hi_volyme = mBand3;
                    m.Frequency = mLowFrequency;
                    m.Q = mHighFrequency;
                    m.Init();
                }
            }
        }

        internal void Update(int sampleRate, int outputChannels, double lowFrequency, double highFrequency, double band1, double band2, double band3)
        {
            SetOutputChannels(outputChannels, sampleRate);
            LowFrequency = lowFrequency;
            HighFrequency = highFrequency;
            Band1 = band1;
            Band2 = band2;
            Band3 = band3;
        }

        public void Process(ref global::PrireNex.DefaultDspPlugins.Effects.Equalizer2.Equalizer2Data data,
                            double[] audioBufferLeft,
                            double[] audioBufferRight,
                            double[] audioBufferLeft_output,
                            double[] audioBufferRight_output)
        {
            // Channel 0 uses the left buffers and any other index the right ones. data.Channels
            // must not exceed the number of filters in mEQ.
            for (int ch = 0; ch < data.Channels; ch++)
            {
                var audioTemp = ch == 0 ? audioBufferLeft : audioBufferRight;
                var audioTempOutput = ch == 0 ? audioBufferLeft_output : audioBufferRight_output;

                var instance = mEQ[ch];
                instance.Process(audioTemp, audioTempOutput);
            }
        }
    }
}
