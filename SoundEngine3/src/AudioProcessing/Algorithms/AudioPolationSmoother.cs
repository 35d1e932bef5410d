/*
 * Removes a slowly drifting offset from audio in place: samples accumulate into a block mean, and
 * each finished block's mean becomes the target that the subtracted offset creeps toward, with all
 * state kept across calls.
 */
namespace SoundEngine3.AudioProcessing.Algorithms
{
    public class AudioPolationSmoother : IAudioPolationSmoother
    {
        private const double ADJUST_SPEED = 0.00001;

        private double mLengthMultiply;
        private int mLength;
        private int mPosition;
        private double mAverange;

        private double mAdjust;
        private double mAdjustPointer;

        public AudioPolationSmoother
            (int buffer)
        {
            mLength = buffer;
            mLengthMultiply = 1.0 / buffer;
        }

        public void Process
            (double[] audio)
        {
            for (int i = 0; i < audio.Length; i++)
            {
                var audioValue = audio[i];
                // Scaling each sample by 1/buffer builds the block mean incrementally instead of
                // summing and dividing later.
                mAverange += audioValue * mLengthMultiply;
                if (mPosition++ > mLength)
                {
                    mPosition = 0;
                    mAdjust = mAverange;
                    mAverange = 0;
                }
                audio[i] = audioValue - mAdjustPointer;
                // The offset closes 0.00001 of the gap per sample, so a target of 0.5 starting
                // from 0 gives 0.000005 after one sample.
                mAdjustPointer += (mAdjust - mAdjustPointer) * ADJUST_SPEED;
            }
        }
    }
}
