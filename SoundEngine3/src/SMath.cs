using System.Collections.Generic;

namespace SoundEngine3
{
    public static class SMath
    {        
        /// <summary>
        /// Snaps value down to the lower step
        /// </summary>        
        public static int SnapTo(double value, int snapStep)
        {
            // The int cast truncates toward zero, so negative values snap up toward zero, not
            // down. Example: 37.9 with step 10 gives 30; -7 with step 10 gives 0.
            var snap = ((int)(value / snapStep)) * snapStep;
            return snap;
        }

        /// <summary>
        /// Snaps value to bigger/next step
        /// </summary>        
        public static int SnapToNext(double value, int snapStep)
        {
            // Always adds a full step, even when value already sits on a step: 30 with step 10
            // gives 40.
            var snap = ((int)(value / snapStep)) * snapStep + snapStep;
            return snap;
        }
        /// <summary>
        /// Snaps value to bigger/next step
        /// </summary>        
        public static double SnapToNext(double value, double snapStep)
        {
            var snap = ((int)(value / snapStep)) * snapStep + snapStep;
            return snap;
        }

        /// <summary>
        /// Finds the index of the first entry at or above the input position
        /// </summary>        
        /// <param name="value">input position</param>
        /// <param name="values">boundary positions</param>        
        /// <returns></returns>
        public static int FindNearestIndex(int value, IList<int> values)
        {
            int nearestIndex = 0;
            for (int i = 0; i < values.Count; i++)
            {
                // Example: boundaries {10, 20, 30} and value 15 returns 1. A value past the last
                // boundary returns the last index, and an empty list 0.
                nearestIndex = i;
                if (value <= values[i])
                {
                    break;
                }
            }
            return nearestIndex;
        }        
    }
}
