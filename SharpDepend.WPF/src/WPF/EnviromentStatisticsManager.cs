/*
 * Reports machine and process figures such as memory, processor count, machine name and display
 * scale. The manager hands out a single statistics object, kept in a static field and shared by
 * every manager instance. Each property reads its value live on every access.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows;

namespace SharpDepend.WPF
{
    internal class EnviromentStatisticsManager : IEnviromentStatisticsManager
    {
        private static EnviromentStatisticsClass mInstance;
        public IEnviromentStatistics EnviromentStatistics
        {
            get
            {
                // Created on first access and reused for every later call.
                if (mInstance == null)
                    mInstance = new EnviromentStatisticsClass();
                return mInstance;
            }
        }

        private class EnviromentStatisticsClass : IEnviromentStatistics
        {
            private System.Text.StringBuilder mSB = new System.Text.StringBuilder();

            private Microsoft.VisualBasic.Devices.ComputerInfo mComputerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

            /// <summary>
            /// Reports managed heap bytes without forcing a collection first, so native allocations
            /// are not counted.
            /// </summary>
            public long AppMemoryUsed { get { return System.GC.GetTotalMemory(false); } }
            /// <summary>
            /// ComputerInfo from the Microsoft.VisualBasic assembly reports physical RAM as a
            /// ulong, cast here to long.
            /// </summary>
            public long TotalMemory { get { return (long)mComputerInfo.TotalPhysicalMemory; } }
            public int CPUSpeed { get { return -1; } }
            public int CPUProcessors { get { return Environment.ProcessorCount; } }
            public string Device { get { return Environment.MachineName; } }

            public double ScaleFactor
            {
                get
                {
                    // Reads non-public static DPI properties of WPF's SystemParameters through
                    // reflection; if a property is not found, GetProperty returns null and the
                    // GetValue call below throws.
                    PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                    PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                    int dpiX = (int)dpiXProperty.GetValue(null, null);
                    int dpiY = (int)dpiYProperty.GetValue(null, null);


                    // Scale is horizontal DPI relative to 96; for example 144 DPI gives 1.5.
                    return dpiX / 96.0;
                }
            }
        }
    }
}
