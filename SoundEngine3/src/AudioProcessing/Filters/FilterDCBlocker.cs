namespace SoundEngine3.AudioProcessing.Filters
    {
    /// <summary>
    /// Filters the DC.
    /// Removes DC noise.
    /// </summary>
    public class FilterDCBlocker : IFilter
        {
        /// <summary>
        /// Fraction of the gap the subtracted offset closes per sample, about 1 / 100000.
        /// </summary>
        private const double ADJUST_SPEED = 0.00001;


        private double mLengthMultiply;
        private int mLength;
        private int mPosition;

        private double mAverange;
        private double mAdjust;

        private double mAdjustPointer;
        

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterDCBlocker"/> class.
        /// </summary>
        /// <param name="buffer">The averange buffer.</param>
        public FilterDCBlocker(int buffer)
            {

            mLength = buffer;
            Reset();
            }


        /// <summary>
        /// Processes the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public void Process(double[] input, double[] output)
            {

            for (int x = 0; x < input.Length; x++)
                {
                
                
                double cur = input[x];
                // Each sample adds 1 / mLength of its value, so the window sum is a mean estimate.
                mAverange += cur * mLengthMultiply;

                if (mPosition++ > mLength)
                    {
                    mPosition = 0;

                    // The finished window's mean becomes the target that mAdjustPointer drifts
                    // toward.
                    mAdjust = mAverange;
                    mAverange = 0;

                    }

                // Subtracts the offset before moving it, so the offset never jumps within a block.
                output[x] = cur - mAdjustPointer;
                mAdjustPointer += (mAdjust - mAdjustPointer) * ADJUST_SPEED;
                }

            }


        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
            {
            mLengthMultiply = 1.0 / mLength;
            mAdjust = 0.0;
            mPosition = 0;

            }




        }
    }
