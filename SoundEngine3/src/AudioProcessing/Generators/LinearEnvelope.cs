/*
 * Scales samples by a straight-line gain from Y1 at X1 to Y2 at X2. The setters cache the Y span
 * and the inverse X span.
 */
namespace SoundEngine3.AudioProcessing.Generators
{
	/// <summary>
	/// Linear envelope limits the range to 0.0&lt;->1.0
	/// </summary>
	public class LinearEnvelope : IEnvelope
    {
        private double mX1;
        private double mX2;
        private double mY1;
        private double mY2;
        private double mYY;
        private double mXX1;

        public double X1
        {
            get
            {
                return mX1;
            }
            set
            {
                mX1 = value;
                Update();
            }
        }

        public double X2
        {
            get
            {
                return mX2;
            }
            set
            {
                mX2 = value;
                Update();
            }
        }

        public double Y1
        {
            get
            {
                return mY1;
            }
            set
            {
                mY1 = value;
                Update();
            }
        }

        public double Y2
        {
            get
            {
                return mY2;
            }
            set
            {
                mY2 = value;
                Update();
            }
        }

        private void Update()
        {
            mYY = mY2 - mY1;
            mXX1 = 1d / (mX2 - mX1);
			// When X1 equals X2 the inverse span is zeroed, so Process returns the gain Y1 for
			// every position.
			if (double.IsNaN(mXX1) || double.IsInfinity(mXX1)) mXX1 = 0;
        }

        public void Process(double position, ref double value)
        {
            // Example: X 0..100 and Y 0..1 at position 25 gives a gain of 0.25. Nothing clamps, so
            // positions outside X1..X2 extrapolate the line.
            value = (value * ( mY1 + mYY * ( mXX1 * (position - mX1) )));
        }
    }
}
