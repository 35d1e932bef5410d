using System;
using System.Collections.Generic;
using SharpDepend.Datatypes;

namespace SharpDepend.Classes
{
    /// <summary>
    /// Static animation class. 
    /// No active usage neccessary but you can call
    /// Update() which updates all animations in use.
    /// </summary>
    public static class AnimationBase
    {
        /// <summary>
        /// Shared stateless curve instances, reused by every animation.
        /// </summary>
        public static readonly LinearAnimation Linear = new LinearAnimation();
        public static readonly TanhAnimation Tanh = new TanhAnimation();
        public static readonly Tanh2hAnimation Tanh2 = new Tanh2hAnimation();

        /// <summary>
        /// Internal method used to store different static animations updates
        /// Call AnimationBase.Update() once to update every static animation
        /// </summary>
        /// <param name="action"></param>
        internal static void AddStaticAnimation(Action action)
        {
            // Each AnimationUtils<T> registers once from its static constructor, so an element
            // type appears only after that type is first used.
            sAnimationsUpdates.Add(action);
        }

        /// <summary>
        /// Updates all static animations
        /// </summary>
        public static void Update()
        {
            // Not locked; registrations from another thread during this loop can race with it.
            for (int i = 0; i < sAnimationsUpdates.Count; ++i)
                sAnimationsUpdates[i]();
        }

        static List<Action> sAnimationsUpdates = new List<Action>();

        #region Default Animations

        public class LinearAnimation : IAnimation
        {
            public double Process(double value)
            {
                return value;
            }
        }

        public class TanhAnimation : IAnimation
        {
            public double Process(double value)
            {
                // Rises fast then flattens; at 1.0 it gives tanh(1.5π), about 0.99984, not exactly
                // 1.
                return System.Math.Tanh(value * System.Math.PI * 1.5);
            }
        }

        public class Tanh2hAnimation : IAnimation
        {
            public double Process(double value)
            {
                // S-curve centred at value 0.8/1.8 ≈ 0.44; input 0 gives about 0.02 and 1 about
                // 0.9995.
                return ((System.Math.Tanh((value * 1.8 - 0.8) * System.Math.PI * 1.5)) * 0.5) + 0.5;
            }
        }

        #endregion
    }
}
