using System;

namespace SoundEngine3.AudioProcessing.Generators
{
	/// <summary>
	/// Makes logarithmic crappy curve for envelope where may some frequesncies may go over
	/// the normal range (SoundEngine3 supports peak values over 1.0 as digital clipping protection is disabled case)
	/// </summary>
	public class LogEnvelope : IEnvelope
    {
        public double X1
        {
            get;
            set;
        }

        public double X2
        {
            get;
            set;
        }

        public double Y1
        {
            get;
            set;
        }

        public double Y2
        {
            get;
            set;
        }

        /// <summary>
        /// Affect the amount of logarithmic
        /// 
        /// -1&lt;->1
        /// 
        /// 0 is crap and fast, -1&lt;->1 may go over / under normal limits 
        /// </summary>
        public double Log
        {
            get;
            set;
        }

        public void Process(double position, ref double value)
        {
            // Position maps to 0 at X1 and 1 at X2. With X1=0, X2=100 and position 25 this gives
            // 0.25.
            double normal = (1d / (X2 - X1)) * (position - X1);

            var log = Log;
            // Blends the linear ramp with tanh(5x). Log 0 stays linear and Log 1 is pure tanh.
            // With x=0.25 and Log 0.5 the result is 0.5*0.848+0.125, about 0.549.
            if (log > 0d)
                normal = (log * Math.Tanh(normal * 5)) + (1d - log) * normal;
            else if (log < 0d)
                normal = (1d - log) * normal + -log * Math.Tanh(-normal * 5);

            value = (value * (Y1 + (Y2 - Y1) * normal));
        }
    }
}
