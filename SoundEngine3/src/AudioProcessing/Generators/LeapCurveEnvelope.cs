/*
 * Scales samples by a quadratic Bezier curve from (X1,Y1) to (X2,Y2) that bends around a control
 * point. Every property setter recomputes the control point and the position scale, so Process
 * only does the per-sample arithmetic.
 */
namespace SoundEngine3.AudioProcessing.Generators
{
	public class LeapCurveEnvelope : IEnvelope
    {
        private double mX1;
        private double mX2;
        private double mY1;
        private double mY2;
        private double mLeap;
        private double mXX1;
        /// <summary>
        /// Control point, placed by Update from the midpoint and Leap.
        /// </summary>
        private double ptrX;
        private double ptrY;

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

        public double Leap
        {
            get
            {
                return mLeap;
            }
            set
            {
                mLeap = value;
                Update();
            }
        }

        private void Update()
        {
            double xc = X1 + (X2 - X1) * 0.5;
            double yc = Y1 + (Y2 - Y1) * 0.5;

            // The control point is pushed from the midpoint by Leap times half the span, forward
            // in X and toward Y1 in Y. With Leap 0 it is the midpoint and the curve is a straight
            // line.
            ptrX = xc + (xc - X1) * mLeap;
            ptrY = yc + (yc - Y2) * mLeap;

            mXX1 = 1d / (X2 - X1);
			// When X1 equals X2 the scale is zeroed, so every position gets the gain Y1.
			if (double.IsNaN(mXX1) || double.IsInfinity(mXX1)) mXX1 = 0;
        }

        public void Process(double position, ref double value)
        {
            // The curve parameter is linear in position; the curve's own X coordinates are
            // computed but never used to pick the point.
            double percent = mXX1 * (position - X1);
            double t1x, t1y;
            DoLeap(X1, Y1, ptrX, ptrY, out t1x, out t1y, percent);

            double t2x, t2y;
            DoLeap(ptrX, ptrY, X2, Y2, out t2x, out t2y, percent);
            // Two rounds of interpolation evaluate the Bezier at percent. Example: X 0..100, Y
            // 0..1, Leap 1 gives a control Y of 0, so position 50 yields a gain of 0.25 rather
            // than 0.5.
            DoLeap(t1x, t1y, t2x, t2y, out t2x, out t2y, percent);

            value = value * t2y;
        }

        private static void DoLeap(double ax, double ay, double bx, double by, out double rX, out double rY, double percent)
        {
            rX = ax + (bx - ax) * percent;
            rY = ay + (by - ay) * percent;
        }
    }
}
