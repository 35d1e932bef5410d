/*
 * Spreads a list of DSP plugins round-robin over one DspThreadPool per thread and blocks until
 * every one has been processed. QueueToProcess sets the pending count and posts each plugin.
 * Worker threads decrement mCount and set mWaitAllEvent when it reaches zero. WaitUntilDone waits
 * on that event and must be called before the next QueueToProcess.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SoundEngine3.DspPlugins;

namespace SoundEngine3.AudioContent
{
    public class ThreadedProcessor : IDisposable
    {
        private int mNextProcessor;
        private DspThreadPool[] mPools;

        private int mOriginalCount;
        private bool mProcessing;

        internal volatile int mCount;
        internal volatile ManualResetEvent mWaitAllEvent = new ManualResetEvent(false);

        /// <summary>
        /// Read only by the constructor, so it must be set before a processor is created; zero or
        /// less means one thread per processor core.
        /// </summary>
        private static int sManuallyThreadCount = 0;
        /// <summary>
        /// Set thread count manually, usefull when debugging something
        /// </summary>
        /// <param name="count"></param>
        public static void SetManuallyThreadCount(int count)
        {
            sManuallyThreadCount = count;
        }

        public ThreadedProcessor()
        {
            var count = sManuallyThreadCount > 0 ? sManuallyThreadCount : Environment.ProcessorCount;
            mPools = new DspThreadPool[count];
            for (int i = 0; i < mPools.Length; i++)
            {
                mPools[i] = new DspThreadPool("Threaded processor " + i, this);
                mPools[i].Start();
            }
        }

        public void QueueToProcess(IList<BaseDspPluginInstance> dsps)
        {
            if (mProcessing) throw new Exception("Can not queue more while prosessing is going on");
            mProcessing = true;

            mOriginalCount = dsps.Count;
            // Set before any plugin is posted, so no worker can bring the count to zero while
            // items are still being queued.
            mCount = mOriginalCount;
            for (int i = 0; i < dsps.Count; i++)
            {
                var dsp = dsps[i];
                // The uint cast keeps the index non-negative after the counter wraps; for example,
                // with 4 pools a counter of 5 posts to pool 1.
                mPools[(int)(unchecked((uint)mNextProcessor++) % (uint)mPools.Length)].AddPost(dsp);
            }
        }

        public void WaitUntilDone()
        {
            // With nothing queued no worker would ever set the event, so the wait is skipped.
            if (mOriginalCount > 0)
            {
                mWaitAllEvent.WaitOne();
                mWaitAllEvent.Reset();
            }
            mProcessing = false;
        }

        public void Dispose()
        {
            for (int i = 0; i < mPools.Length; i++)
            {
                mPools[i].Dispose();
            }
            mWaitAllEvent.Set();
        }
    }
}
