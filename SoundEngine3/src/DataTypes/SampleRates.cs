/*
 * An ordered list of sample rates in Hz, filled only through its two factories. One gives a fixed
 * common set; the other gives each candidate rate that a supplied test accepts. Callers read rates
 * by index and map a rate back to its index with GetIndex.
 */
using SoundEngine3.DspPlugins.Meta;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace SoundEngine3.DataTypes {
    public class SampleRates {
        /// <summary>
        /// The same rates as the candidate table. A number cast to this enum keeps its value.
        /// </summary>
        public enum Value {
            _22050 = 22050,
            _32000 = 32000,
            _44100 = 44100,
            _48000 = 48000,
            _64200 = 64200,
            _88200 = 88200,
            _96000 = 96000,
            _192000 = 192000,
        }

        /// <summary>
        /// Source: http://msdn.microsoft.com/en-us/library/dd370845.aspx
        /// </summary>
        List<int> mSampleRates = new List<int>();

        /// <summary>
        /// Tried in ascending order, so supported sets come out ascending.
        /// </summary>
        static int[] PossibeSampleRates = new int[] {
            22050,
            32000,
            44100,
            48000,
            64200,
            88200,
            96000,
            192000,
        };

        /// <summary>
        /// A fixed list, not checked against any device. 22050, 32000 and 64200 are left out.
        /// </summary>
        public static SampleRates GetCommonSampleRates() {
            SampleRates rates = new SampleRates();

            rates.Add(44100);
            rates.Add(48000);
            rates.Add(88200);
            rates.Add(96000);
            rates.Add(192000);

            return rates;
        }

        /// <summary>
        /// Example: a test accepting only 44100 and 48000 gives a set of 2, with 44100 at index 0.
        /// If nothing passes, the set is empty.
        /// </summary>
        public static SampleRates GetSupportedSampleRates(SampleRateSupportTest test) {
            SampleRates rates = new SampleRates();

            for (int i = 0; i < PossibeSampleRates.Length; i++) {
                var item = PossibeSampleRates[i];

                if (test(item)) {
                    rates.Add(item);
                }
            }

            return rates;
        }

        public int Count {
            get { return mSampleRates.Count; }
        }

        /// <summary>
        /// Private, so the factories are the only way to fill a set.
        /// </summary>
        void Add(int sampleRate) {
            mSampleRates.Add(sampleRate);
        }

        /// <summary>
        /// Returns sample rate in Hz
        /// </summary>
        public int this[int index] {
            get {
                return mSampleRates[index];
            }
        }

        /// <summary>
        /// Throws instead of returning -1 when the rate is missing. Searching from the end returns
        /// the last match, though neither factory adds duplicates.
        /// </summary>
        public int GetIndex(int sampleRate) {
            for (int i = mSampleRates.Count - 1; i >= 0; --i) {
                if (mSampleRates[i] == sampleRate)
                    return i;
            }

            throw new Exception("Sample rate index not found");
        }
    }
}
