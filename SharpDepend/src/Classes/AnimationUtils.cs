using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace SharpDepend.Classes
{
    /// <summary>
    /// AnimationUtils makes it possible to animate any datatype at any time with any UI or restraints for the important values.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class AnimationUtils<T>
    {
        static List<CurrentAnimation<T>> sCurrentAnimations;

        /// <summary>
        /// Also calls AnimationBase.AddStaticAnimation
        /// </summary>
        static AnimationUtils()
        {
            // One list per type T, since each closed generic type has its own static fields.
            sCurrentAnimations = new List<CurrentAnimation<T>>();
            AnimationBase.AddStaticAnimation(Update);
        }

        internal static void Update()
        {
            // The same lock guards Run, ReuseRun and Stop against concurrent list changes.
            lock (sCurrentAnimations)
            {
                if (sCurrentAnimations.Count > 0)
                {
                    var now = DateTime.Now;
                    // Walks backwards so removing finished entries does not skip items still to be
                    // updated.
                    for (int i = sCurrentAnimations.Count - 1; i >= 0; --i)
                    {
                        var cur = sCurrentAnimations[i];

                        // Passes the animation's own Data, so the data argument of Update is
                        // always cur.Data here.
                        if (cur.Update(now, cur.Data))
                            sCurrentAnimations.Remove(cur);
                    }
                }
            }
        }

        /// <summary>
        /// Runs an animation with a certain time and a Progress callback and pass in some data
        /// </summary>
        /// <param name="time"></param>
        /// <param name="process"></param>
        /// <param name="data"></param>
        public static CurrentAnimation<T> Run(TimeSpan time, AnimationTick<T> process, T data)
        {
            // Uses the linear curve, so progress reaches the callback unchanged.
            return Run(time, process, AnimationBase.Linear, data);
        }

        /// <summary>
        /// Runs an animation with a certain time and a process Callback and pass in some data
        /// </summary>
        /// <param name="time"></param>
        /// <param name="process"></param>
        /// <param name="data"></param>
        public static CurrentAnimation<T> Run(TimeSpan time, AnimationTick<T> process, IAnimation animation, T data)
        {
            // The constructor starts the clock, so time already counts before the animation is
            // listed.
            var cur = new CurrentAnimation<T>(time, data);
            cur.Process = process;
            cur.Animation = animation;
            lock (sCurrentAnimations)
            {
                sCurrentAnimations.Add(cur);
            }
            return cur;
        }

        /// <summary>
        /// Run the same animation again.
        /// This prevents any allocation of any further resources
        /// Save time when you allocate it once and run it lots of times.
        /// !Handle with care!
        /// If you stop it and run it again the callbacks don't change.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="process"></param>
        /// <param name="data"></param>
        public static void ReuseRun(CurrentAnimation<T> reusableAnimation, TimeSpan time, AnimationTick<T> process, T data)
        {
            var cur = reusableAnimation;
            // Keeps the previous Animation curve; only Process and Data are replaced.
            reusableAnimation.Setup(time, data);
            cur.Process = process;
            lock (sCurrentAnimations)
            {
                // No duplicate check: reusing one still running adds it twice and it advances
                // twice per Update.
                sCurrentAnimations.Add(cur);
            }
        }

        /// <summary>
        /// Stops the a CurrentAnimation, make sure it is running
        /// </summary>
        /// <param name="animation"></param>
        public static void Stop(CurrentAnimation<T> animation)
        {
            lock (sCurrentAnimations)
            {
                // Skips animations already finished or never listed, so Finish(true) runs at most
                // once per run.
                if (animation.IsAnimating &&
                    sCurrentAnimations.Contains(animation))
                {
                    sCurrentAnimations.Remove(animation);
                    animation.Finish(true);
                }
            }
        }
    }

}
