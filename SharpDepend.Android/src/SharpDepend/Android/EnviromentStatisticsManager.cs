/*
 * Reports Android process memory, processor count, device manufacturer and display scaled density
 * through one lazily created statistics object. That object reads each value fresh on every
 * property access.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace SharpDepend.Android
{
    internal class EnviromentStatisticsManager : IEnviromentStatisticsManager
    {
        class EnviromentStatisticsClass : IEnviromentStatistics
        {
            readonly Context mContext;

            public EnviromentStatisticsClass(Context context)
            {
                mContext = context;
            }

            public long AppMemoryUsed
            {
                get
                {
                    // Bytes of Java heap in use: the heap currently allocated minus its free part.
                    return Java.Lang.Runtime.GetRuntime().TotalMemory() - Java.Lang.Runtime.GetRuntime().FreeMemory();
                }
            }

            public long TotalMemory
            {
                get { return Java.Lang.Runtime.GetRuntime().TotalMemory(); }
            }

            public int CPUSpeed
            {
                // Always returns -1.
                get { return -1; }
            }

            public int CPUProcessors
            {
                get { return System.Environment.ProcessorCount; }
            }

            public string Device
            {
                get { return global::Android.OS.Build.Manufacturer; }
            }

            public double ScaleFactor
            {
                // Android's ScaledDensity also includes the user's font size setting.
                get { return mContext.Resources.DisplayMetrics.ScaledDensity; }
            }
        }

        readonly Context mCcontext;

        /// <summary>
        /// Static, so every manager returns the first object created and the Context that object
        /// captured.
        /// </summary>
        static EnviromentStatisticsClass mInstance;
        public EnviromentStatisticsManager(Context context)
        {
            mCcontext = context;
        }

        #region IEnviromentStatisticsManager Members

        public IEnviromentStatistics EnviromentStatistics
        {
            get
            {
                if (mInstance == null)
                    mInstance = new EnviromentStatisticsClass(mCcontext);

                return mInstance;

            }
        }

        #endregion
    }
}
