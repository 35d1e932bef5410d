/*
 * Times two actions over the same number of loops using DateTime ticks (100 ns units), and reports
 * each raw time plus how much faster each action was than the other, as a percentage.
 */
using System;

namespace SoundEngine3.Performance
{
    public class SpeedBenchmark
    {
        Action mMethod1;
        Action mMethod2;

        public string Result1 { get; private set; }
        public string ResultProcent1 { get; private set; }

        public string Result2 { get; private set; }
        public string ResultProcent2 { get; private set; }

        public SpeedBenchmark(Action method1, Action method2)
        {
            mMethod1 = method1;
            mMethod2 = method2;
        }

        public void Run(int loops)
        {
            // Runs each action once before timing starts, so first-call costs stay out of the
            // measurement.
            mMethod1.DynamicInvoke();
            mMethod2.DynamicInvoke();

            var diff0 = DateTime.Now.Ticks;
            for (int i = 0; i < loops; i++)
                mMethod1();
            var diff1 = DateTime.Now.Ticks; var diff2 = DateTime.Now.Ticks;
            for (int i = 0; i < loops; i++)
                mMethod2();
            var diff3 = DateTime.Now.Ticks;

            double result1 = diff1 - diff0;
            double result2 = diff3 - diff2;

            Result1 = result1.ToString();
            Result2 = result2.ToString();
            // If result1 is 80 and result2 is 100, ResultProcent1 is -(80 - 100) = 20 and
            // ResultProcent2 is -(125 - 100) = -25. A positive value means that method was faster.
            ResultProcent1 = (-(((result1 / result2 * 100) - 100))).ToString();
            ResultProcent2 = (-(((result2 / result1 * 100) - 100))).ToString();
        }
    }
}
