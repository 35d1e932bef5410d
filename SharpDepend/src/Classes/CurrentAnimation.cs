using System;

namespace SharpDepend.Classes
{
    /// <summary>
    /// Holds data on an animation that is currently active.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CurrentAnimation<T>
    {
        public T Data;
        /// <summary>
        /// Time when the animation started.
        /// </summary>
        public DateTime StartTime { get; private set; }
        /// <summary>
        /// Time when the animation finishes.
        /// </summary>
        public DateTime EndTime { get; private set; }
        /// <summary>
        /// The static difference in time of StartTime to EndTime 
        /// always the same independent of its Running state.
        /// </summary>
        public TimeSpan DiffTime { get; private set; }
        /// <summary>
        /// True, while the animation is running.
        /// </summary>
        public bool IsAnimating { get; private set; }
        /// <summary>
        /// Creates an animation which can be cancelled.
        /// </summary>
        /// <param name="Time">Time of the animation</param>
        /// <param name="data">to pass on</param>
        public CurrentAnimation(TimeSpan Time, T data)
        {
            Setup(Time, data);
        }

        /// <summary>
        /// Resets the clock to now, so Restart and ReuseRun measure from the call, not the original
        /// start.
        /// </summary>
        internal void Setup(TimeSpan Time, T data)
        {
            DiffTime = Time;
            StartTime = DateTime.Now;
            EndTime = StartTime + Time;
            Data = data;
            IsAnimating = true;
        }
        /// <summary>
        /// Do not use this method if you don't know what you are doing.
        /// It is only called internally in the AnimationUtils.
        /// </summary>
        /// <param name="time">the time in the current frame</param>
        /// <param name="data">is passed on</param>
        /// <returns>false, if the animation should be updated again else it is stopped.</returns>
        public bool Update(DateTime time, T data)
        {
            // Fraction of elapsed time, e.g. 250 ms into a 1 s animation gives 0.25; a zero
            // DiffTime divides by zero ticks and yields infinity or NaN.
            double progress = 1.0 / DiffTime.Ticks * (time - StartTime).Ticks;
            // Only progress strictly above 1 ends the run; the final call clamps to 1.0 so the
            // curve's end value is always delivered once.
            if (progress > 1)
            {
                Process(Animation.Process(1.0), true, data);
                IsAnimating = false;
                // True tells AnimationUtils to drop this animation from its list.
                return true;
            }
            else
                Process(Animation.Process(progress), false, data);
            return false;
        }

        /// <summary>
        /// Process and Animation must be assigned before Update or Finish runs, or the call fails
        /// on null.
        /// </summary>
        public AnimationTick<T> Process { get; set; }
        public IAnimation Animation { get; set; }

        /// <summary>
        /// Called in the AnimationUtils
        /// When the main animation has ended or if is was cancelled.
        /// Unused but should be called to notify every listener.
        /// </summary>
        public void Finish(bool canceled)
        {
            // A cancelled animation skips the final callback and simply stops where it is.
            if (canceled)
            {
                IsAnimating = false;
                return;
            }
            // Unlike Update, this passes 1.0 raw instead of running it through Animation.Process.
            Process(1.0, true, Data);
            IsAnimating = false;
        }

        /// <summary>
        /// Restarts the same animation again.
        /// </summary>
        public void Restart()
        {
            // Only resets timing; it does not re-add the animation to AnimationUtils' running
            // list.
            Setup(DiffTime, Data);
        }

        /// <summary>
        /// Restarts the same animation again with new values.
        /// </summary>
        /// <param name="Time">new Time</param>
        /// <param name="data">new data</param>
        public void Restart(TimeSpan Time, T data)
        {
            Setup(Time, data);
        }
    }
}
