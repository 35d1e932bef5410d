/*
 * Times two handlers on every render and shows each one's elapsed ticks as a bar, left and right,
 * inside a gray panel. The constructor attaches two numeric loops of its own to the events, so
 * both bars have something to measure from the start. Render runs each handler between the
 * stopwatch's Start and Stop and copies ElapsedTicks to that bar's Value. When a reading exceeds
 * that side's recorded maximum, the maximum is raised. Both bars then get the larger of the two
 * maxima, so their lengths stay comparable.
 */
using System;
using System.Linq;

using SharpDepend.Datatypes;
using SharpDepend.Storage;

using ValraVo.Graphics.GUI;

using SharpDepend;


using ValraVo.Graphics.EntityProperties;
using static SharpDepend.Manager;


namespace ValraVo.Graphics.Components.Experiments
{
    public class PerformenceVisualizer : Panel
    {
        DiodsPanel left;
        DiodsPanel right;
        
        IStopwatch m_timer;
        long m_leftMaxTime = 0;
        long m_rightMaxTime = 0;

        public PerformenceVisualizer( BasicGuiManager engineCore): base(engineCore)
        {
            this.BackgroundColor = Color.Gray;

            m_timer = StopwatchManager.CreateStopwatch();

            // Both bars use percent dimensions, 40 wide and 90 high, placed at X 5 and X 55, so
            // they sit side by side.
            left = new DiodsPanel(engineCore, true);
            left.BackgroundColor = Color.LightBlue;
            left.Diods = false;
            left.DimensionInProcent = true;
            left.Width = 40;
            left.Height = 90;
            left.X = 5;
            left.Y = 5;

            this.AddPart(left);

            right = new DiodsPanel(engineCore, true);
            right.BackgroundColor = Color.Blue;
            right.Diods = false;
            right.DimensionInProcent = true;
            right.Width = 40;
            right.Height =90;
            right.X = 55;
            right.Y = 5;
            this.AddPart(right);

            // Other handlers can still be added, and they will be timed together with these.
            this.RunMethodLeft += new Action(PerformenceVisualizer_RunMethodLeft);
            this.RunMethodRight += new Action(PerformenceVisualizer_RunMethodRight);
        }

        void PerformenceVisualizer_RunMethodLeft()
        {
            double result = 0;
            double amplitude = 123;

            double frequency = 0.12;
            double multiplier = 1.03;

            // 6.28 × 0.12 = 0.7536, which is greater than 0.5, so every pass of the loop adds
            // 0.7536 - 1 = -0.2464.
            double phaseStep = 6.28 * frequency;

            // Counts from 1000000 down to 0, which is 1000001 passes.
            for (int i = 1000000; i > (-1); i--)
            {
                result += ((phaseStep) > (0.5)) ? (phaseStep - 1) : (((phaseStep) * amplitude) * multiplier);
            }
        }

        void PerformenceVisualizer_RunMethodRight()
        {
            double result = 0;
            double amplitude = 123;

            double frequency = 0.12;
            double multiplier = 1.03;

            double phaseStep = 6.28 * frequency;

            double[] waveArray = SoundEngine3.LookupTables.Saw;
            double step2 = amplitude * multiplier;
            for (int i = 1000000; i > (-1); i--)
            {
                // The index is (int)(0.7536 × 100) = 75 on every pass, and the amplitude product
                // is computed once before the loop.
                result += waveArray[(int)(phaseStep * 100)] * step2;
            }
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            Double leftValue = 0;
            Double rightValue = 0;

            if (RunMethodLeft != null)
            {
                m_timer.Start();
                RunMethodLeft();
                m_timer.Stop();

                // ElapsedTicks is a long, widened to double for the bar.
                leftValue = m_timer.ElapsedTicks;
                
                left.Value = leftValue;

                if (leftValue > m_leftMaxTime)
                { 
                    // The new maximum is set to 1.5 times the reading, giving the bar headroom: a
                    // reading of 200 ticks sets it to 300. It is raised only when a reading
                    // exceeds it.
                    m_leftMaxTime = (long)(leftValue * 1.5f);
                    // Both bars get the shared maximum, so the left and right bars use one scale.
                    left.MaxValue = Math.Max(m_leftMaxTime, m_rightMaxTime);
                    right.MaxValue = Math.Max(m_leftMaxTime, m_rightMaxTime);
                }
            }

            if (RunMethodRight != null)
            {
                m_timer.Start();
                RunMethodRight();
                m_timer.Stop();

                rightValue = m_timer.ElapsedTicks;
                right.Value = rightValue;

                if (rightValue > m_rightMaxTime)
                {
                    m_rightMaxTime = (long)((double)rightValue * 1.5);

                    left.MaxValue = Math.Max(m_leftMaxTime, m_rightMaxTime);
                    right.MaxValue = Math.Max(m_leftMaxTime, m_rightMaxTime);
                }
            }
         
            // The bars are drawn after their values are updated, so each frame shows the timings
            // just taken.
            base.Render(canvas, parent);
        }
        
        public event Action RunMethodLeft;
        public event Action RunMethodRight;
    }
}
