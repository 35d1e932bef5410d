/*
 * Builds a three-segment gain envelope over one beat, with a curved rise, a flat hold at 1 and a
 * curved fall, and applies it to the left and right buffers from a given position. Setup sets the
 * dip depth, the curve shape and the segment times derived from samplesPerBeat.
 */
using System;
using System.Linq;

namespace DefaultDspPluginsLib.Depricated
{
    class Effect_SideChaining
    {
        SoundEngine3.AudioProcessing.Generators.EnvelopeManager2 mSideChaining;

        public SoundEngine3.AudioProcessing.Generators.EnvelopeManager2 EnvelopeManager
        {
            get { return mSideChaining; }
        }

        SoundEngine3.AudioProcessing.Generators.LeapCurveEnvelope up;
        SoundEngine3.AudioProcessing.Generators.LinearEnvelope distance;
        SoundEngine3.AudioProcessing.Generators.LeapCurveEnvelope down;

        public Effect_SideChaining()
        {
            mSideChaining = new SoundEngine3.AudioProcessing.Generators.EnvelopeManager2();
            
            up = new SoundEngine3.AudioProcessing.Generators.LeapCurveEnvelope();
            mSideChaining.Add(up);
            
            distance = new SoundEngine3.AudioProcessing.Generators.LinearEnvelope();
            mSideChaining.Add(distance);
            
            down = new SoundEngine3.AudioProcessing.Generators.LeapCurveEnvelope();
            mSideChaining.Add(down);
        }

        /// <summary>
        /// The envelope dips to 1 - value: e.g. value 0.8 gives up Y1 0.2 and Y2 1, a hold at 1,
        /// and down from 1 to 0.2.
        /// </summary>
        public void SetVolyme(double value)
        {
            up.Y2 = 1.0f;
            up.Y1 = 1.0f - value;

            distance.Y1 = 1.0f;
            distance.Y2 = 1.0f;

            down.Y2 = 1.0f - value;
            down.Y1 = 1.0f;
        }

        public void SetFallbackCurve(double value)
        {
            up.Leap = value;
            down.Leap = value;
        }

        /// <summary>
        /// Example with beatSamples 1000, value 0.25 and mFallbackDistanceCalc 100: leap is 250,
        /// the hold ends at 750, up.X2 is 650 and down covers 750..1000; up.X2 is clamped at 0 when
        /// the distance share exceeds the remaining hold.
        /// </summary>
        public void SetFallback(double value, double beatSamples)
        {
            double leapMillisecond = beatSamples * value;
            double distanceMillisecond = beatSamples - leapMillisecond;
            up.X2 = Math.Max(0, distanceMillisecond - mFallbackDistanceCalc);

            distance.X1 = up.X2;
            distance.X2 = distanceMillisecond;

            down.X1 = distanceMillisecond;
            down.X2 = beatSamples;
        }

        double mFallbackDistanceCalc;
        /// <summary>
        /// Stores the distance as a share of the beat and reapplies SetFallback with the stored
        /// mFallback, so mFallback must already be set.
        /// </summary>
        public void SetFallbackDistance(double value, double beatSamples)
        {
            mFallbackDistanceCalc = value * beatSamples;
            SetFallback(mFallback, beatSamples);
        }

        double mFallback;

        public void Setup(double volume, double fallback, double curve, double distance, int samplesPerBeat)
        {
            mFallback = fallback;

            SetVolyme(volume);
            SetFallbackCurve(curve);
            SetFallbackDistance(distance, samplesPerBeat);

            SetFallback(fallback, samplesPerBeat);
        }

        public void Process(double chainigPosition, double[] sound_left, double[] sound_right, double[] sound_left_out, double[] sound_right_out)
        {
            // The position is set once, before both channels are processed by the same envelope
            // manager.
            mSideChaining.CurrentPosition = chainigPosition;
            mSideChaining.Process(sound_left, sound_left_out);
            mSideChaining.Process(sound_right, sound_right_out);
        }
    }
}
