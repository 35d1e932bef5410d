/*
 * Subtracts a ring-buffer mean from audio in place; each call subtracts the mean computed two
 * calls earlier, because it first promotes the pending mean and only then recomputes it.
 */
namespace SoundEngine3.AudioProcessing.Algorithms
{
    public class AudioPolationSmootherBuffered : IAudioPolationSmoother
    {
        private double[] mBuffer;
        private int mLength;
        private int mPosition;
        private double mAverange;
        private double mAverangeNext;
        private double mEnv;

        public AudioPolationSmootherBuffered
            (int buffer)
        {
            mBuffer = new double[buffer];
        }

        public void Process
            (double[] audio)
        {
            for (int i = 0; i < audio.Length; i++)
            {
                mBuffer[mPosition] = audio[i];
                // Wrapping keeps the buffer holding the latest buffer-length samples, overwriting
                // the oldest.
                mPosition = (mPosition + 1) % mBuffer.Length;
                audio[i] -= mAverange;
            }
            mAverange = mAverangeNext;

            mAverangeNext = 0;
            for (int i = mBuffer.Length - 1; i >= 0; i--)
            {
                mAverangeNext += mBuffer[i];
            }
            mAverangeNext /= mBuffer.Length;
        }
    }
}
