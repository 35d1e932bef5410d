/*
 * Holds recorded audio in two growable double arrays, one for each side, and plays it back through
 * AudioBase. Record copies a block of channel samples into the arrays at a given position,
 * quadrupling an array when a write runs past its end. The left writes set Length.
 */
using System;
using SoundEngine3.AudioProcessing;

namespace SoundEngine3.AudioFile
{
    public sealed class AudioMemoryStream : AudioBase
    {
        private int mLength;
        private double[] mLeft;
        private double[] mRight;
        private bool mIsRecording;

        public override bool IsValid
        {
            get { return true; }
        }

        public override double Length
        {
            get { return (double)mLength; }
        }
        
        public override bool CanStream
        {
            get { return false; }
        }

        public override bool IsRecording
        {
            get { return mIsRecording; }
        }

        public AudioMemoryStream()
            : base(null)
        {
            // The starting capacity is 441000 samples per side; Length starts at 0 and grows only
            // in Record.
            this.mLeft = new double[44100 * 10];
            this.mRight = new double[44100 * 10];
        }

        public override double GetSample(int channelIndex, int index)
        {
            // Index 0 is left and any other index is right; indices between Length and the
            // capacity read as 0.
            if (channelIndex == 0)
                return mLeft[index];
            else
                return mRight[index];
        }

        public override int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength)
        {
            int recordedSamples = 0;

            // Copies indices from the offset up to offset + sampleLength, capped at the buffer
            // size: BufferSize 256, offset 200 and length 100 copy 56 samples. The target is i
            // plus the file position, so with position 1000 the first sample lands at 1200.
            for (int i = channelsSampleOffset; i < Math.Min(left.BufferSize, channelsSampleOffset + sampleLength); i++)
            {
                int pos = (int)(i + audioFileSamplePosition);
                if (pos >= mLeft.Length)
                {
                    mLeft = ExtendAudioBuffer(mLeft);
                }

                mLeft[pos] = left.Samples[i];
                // Only the left channel decides Length.
                mLength = Math.Max(mLength, pos + 1);

                recordedSamples++;
            }

            for (int i = channelsSampleOffset; i < Math.Min(right.BufferSize, channelsSampleOffset + sampleLength); i++)
            {
                int pos = (int)(i + audioFileSamplePosition);
                if (pos >= mRight.Length)
                {
                    mRight = ExtendAudioBuffer(mRight);
                }

                mRight[pos] = right.Samples[i];
            }

            RaiseRecordedChunk((int)audioFileSamplePosition, recordedSamples);

            return recordedSamples;
        }

        private double[] ExtendAudioBuffer(double[] mLeft)
        {
            // Growth is fourfold; one step is enough while the write position advances by one per
            // sample.
            var newBuffer = new double[mLeft.Length * 4];
            Array.Copy(mLeft, newBuffer, mLeft.Length);
            return newBuffer;
        }

        public override void Dispose()
        {
        }
    }
}
