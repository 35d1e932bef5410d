/*
 * Applies volume envelopes to a buffer of samples, using each sample's position to pick the
 * envelope whose X1..X2 range holds it. The caller registers envelopes with Add and Remove, sets
 * CurrentPosition, then calls Process per block. Process reads CurrentPosition but does not
 * advance it, so each block starts wherever the caller last set it. Positions wrap modulo the
 * largest X2, so the envelope set repeats as a loop.
 */
using SoundEngine3.AudioProcessing.Filters;
using System;
using System.Collections.Generic;

namespace SoundEngine3.AudioProcessing.Generators
{
	/// <summary>
	/// Used with EnvelopeFilter to create volyme envelope for audio stream
	/// 
	/// The logic is: if audio level goes beyond any enveloper's X2 value the
	/// manager finds a new envelope and so on.
	/// 
	/// If will work as an audio loop it will try to ensure that there is newer
	/// pause between loop runs.
	/// </summary>
	public class EnvelopeManager2 : IFilter
    {
        /// <summary>
        /// Searched in insertion order, so where ranges overlap the earlier-added envelope wins.
        /// </summary>
        private List<IEnvelope> mEnvelopes = new List<IEnvelope>();

		public double CurrentPosition
        {
            get;
            set;
        }

        /// <summary>
        /// The loop length is the largest X2, or 0 when there are no envelopes; X1 values play no
        /// part.
        /// </summary>
        public double EndPosition
        {
            get
            {
                double ret = 0;
                for (int i = 0; i < mEnvelopes.Count; i++)
                {
                    var tmp = mEnvelopes[i];
                    if (tmp.X2 > ret) ret = tmp.X2;
                }
                return ret;
            }
        }

        public void Add(IEnvelope envelope)
        {
            mEnvelopes.Add(envelope);
        }

        public void Remove(IEnvelope envelope)
        {
            mEnvelopes.Remove(envelope);  
        }

        public void Process(double[] input, double[] output)
        {
            int lenght = input.Length;

            double endPos = EndPosition;
            // The int cast means an end below 1 also counts as empty; without this return, the
            // modulo below would divide by zero.
            if ((int)endPos == 0)
            {
                Array.Copy(input, output, lenght);
                return;
            }
            // Example: envelopes [0,100) and [100,200) with CurrentPosition 450 give endPos 200
            // and a start level of 50, inside the first envelope.
            int level = (int)CurrentPosition % (int)endPos;
            IEnvelope envelope = GetEnvelope(level);
            // With no envelope covering the level, the range is just the next position, so the
            // sample passes unchanged and the next sample searches again.
            double envRange = envelope != null ? envelope.X2 : level + 1;

            for (int i = 0; i < lenght; i++)
            {
                // Continuing the example, level 100 selects the second envelope; at level 200 the
                // loopback branch wraps to 0 and the first envelope is found again.
                if (level >= envRange)
                {
                    if (level >= endPos) // loopback case
                    {
                        level = level % (int)endPos;
                        envelope = GetEnvelope(level);
                        envRange = envelope != null ? envelope.X2 : level + 1;
                    }
                    else
                    {
                        envelope = GetEnvelope(level);
                        envRange = envelope != null ? envelope.X2 : level + 1;
                    }
                }

                // The envelope receives the position before the increment, so sample i of the
                // block is processed at level start+i.
                double value = input[i];
                if (envelope != null)
                    envelope.Process(level++, ref value);
                else
                    level++;
                output[i] = value;
            }
        }

        public void ProcessAmplitude(double[] input, double[] output)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ranges are half-open: X1 belongs to an envelope and X2 belongs to the next one.
        /// </summary>
        private IEnvelope GetEnvelope(double x)
        {
            for (int i = 0; i < mEnvelopes.Count; i++)
            {
                var tmp = mEnvelopes[i];
                if (x >= tmp.X1 && x < tmp.X2)
                    return tmp;
            }
            return null;
        }

        public void Reset()
        {

        }

        public void SetBitrate(double bitrate)
        {
        }
    }
}
