/*
 * Static audio helpers: gain-fraction to decibel to linear-volume conversion, semitone frequency
 * ratios, simple waveform shapes over a 0–1 phase, sample-rate pitch ratios, and NaN or infinity
 * checks. The static constructor fills the semitone table that Pow_Note reads, and PercentVolumeFL
 * chains PercentageToDb into Volume.
 */
using System;
namespace SoundEngine3
{
    public static class SoundMath
    {
        /// <summary>
        /// Equals 2π; a const may refer to pi even though pi is declared below it.
        /// </summary>
        public const double pi_360 = 360 * pi / 180;
        public const double pi = Math.PI;
        public const double pi_negative = -Math.PI;
        public const double pi_2 = Math.PI / 2;
        public const double pi_2_negative = -Math.PI / 2;

        /// <summary>
        /// The twelfth root of two, so twelve steps double a frequency.
        /// </summary>
        public const double PowNote = 1.05946309435929;
        public const double FLKeyNoteC0 = 4.1084625;
        public const double FLKeyNoteC1 = 8.1758;
        public const double FLKeyNoteC2 = 16.3516;
        public const double FLKeyNoteC3 = 32.7032;
        public const double FLKeyNoteC4 = 65.4064;
        public const double FLKeyNoteC5 = 130.813;
        public const double FLKeyNoteC6 = 261.626;
        public const double FLKeyNoteC7 = 523.251;
        public const double FLKeyNoteC8 = 1046.5;
        public const double FLKeyNoteC9 = 2093;
        public const double FLKeyNoteC10 = 4186.01;
        public const double FLKeyNoteC11 = 8372.0192;
        public const double FLKeyNoteC12 = 16744.0384;

        static double[] POWNOTE_TABLE;

        static SoundMath()
        {
            // Entry i holds PowNote to the power i, covering 0 to 255 semitones.
            POWNOTE_TABLE = new double[256];
            for (int i = 0; i < POWNOTE_TABLE.Length; i++)
                POWNOTE_TABLE[i] = Math.Pow(PowNote, i);
        }

        private static double PercentageToDb(double percent, double max)
        {
            // Each halving of percent below 0.5 subtracts max dB: 0.5 gives 0, and 0.25 gives
            // -max. A percent of 0 yields negative infinity.
            return max * (1 - Math.Log(percent) / Math.Log(0.5));
        }
                
        /// <summary>
        /// FL Studio: Gain [0-1.25]
        /// </summary>
        public static double PercentageToDb(double percent)
        {
            // The input is halved first, so 1 maps to 0 dB. Above 1 the steeper 17.3 slope
            // applies: 1.25 becomes 0.625, about 5.57 dB.
            if (percent > 1)
                return PercentageToDb(0.5 * percent, 17.3);
            else
                return PercentageToDb(0.5 * percent, 11.5);
        }

        /// <param name="db">See PercentageToDb()</param>
        public static double Volume(double db)
        {
            // Computes 10^(db/20): 0 dB gives 1, and -20 dB gives 0.1.
            return Math.Pow(10, db * 0.05f);
        }               
        public static double ExpRange(double value, double start, double stop)
        {
            // Computes exp(2π(value-1)), so value 1 gives exactly stop, while value 0 lands about
            // 0.0019 of the span above start.
            return Math.Exp(value * pi * 2 - SoundMath.pi_360) * (stop - start) + start;
        }
        public static double ExpRange(double value)
        {
            return Math.Exp(value * pi * 2 - SoundMath.pi_360);
        }
        public static double PercentVolumeFL(double percent)
        {
            return SoundMath.Volume(
                SoundMath.PercentageToDb(percent));
        }
        public static double saw2(ref double v)
        {
            return -0.5 + (v);
        }
        public static bool IsValid(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return false;
            }
            return true;
        }
        public static double IsValidInternal(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                // Returns the value unchanged when finite. The array overload stops at the first
                // bad entry.
                throw new Exception("Invalid double value: " + value);
            }
            return value;
        }
        public static void IsValidInternal(double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                IsValidInternal(values[i]);                
            }
        }
        public static double saw(ref double v)
        {
            // Phase up to 0.5 passes through, and later phase drops by 1. Thus 0.5 gives 0.5, then
            // 0.51 jumps to -0.49.
            if (v <= 0.5)
                return v;
            else
                return -1 + (v);
        }
        public static double square(ref double v)
        {
            if (v < 0.5)
                return -1.0;
            else
                return 1.0;
        }

        public static double ConvertToPitch(int sourceSampleRate, int destinationSampleRate)
        {
            // A zero destination falls back to the source rate, giving a ratio of 1. Both zero
            // become 1 to avoid dividing by zero.
            if (destinationSampleRate == 0)
            {
                destinationSampleRate = sourceSampleRate;
                if (destinationSampleRate == 0)
                {
                    destinationSampleRate = 1;
                    sourceSampleRate = 1;
                }
            }
            double ret = (double)sourceSampleRate / (double)destinationSampleRate;
            return ret;
        }

        public static void Range(ref double value, double minValue, double maxValue)
        {
            // If minValue exceeds maxValue, the result is maxValue.
            value = Math.Min(maxValue, Math.Max(minValue, value));
        }

        public static double Pow_Note(double b)
        {
            int index = (int)b;
            double fraction = b - index;
            // Non-positive input returns 1.
            if (b <= 0)
                return POWNOTE_TABLE[0];
            if (fraction == 0 && index < POWNOTE_TABLE.Length)
                return POWNOTE_TABLE[index];
            // Fractional semitones interpolate linearly between neighbours: 12.5 gives about
            // 2.0595 against the exact 2.0598. From index 255 up, the code falls back to Math.Pow.
            if (index + 1 < POWNOTE_TABLE.Length)
            {
                double value = POWNOTE_TABLE[index];
                double value2 = POWNOTE_TABLE[index + 1];
                return value + (value2 - value) * fraction;
            }
            return Math.Pow(PowNote, b);
        }
    }
}
