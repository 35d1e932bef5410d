// Stand-in for a video source: a clock with no frames behind it. It keeps the time the engine
// syncs it to while started, and never raises OnBufferUpdate.
using System;
using System.Diagnostics;
using SoundEngine3;

namespace RaltaTo.Core.BuiltInSoundDevices
{
    /// <summary>
    /// The video device that is there on every platform, so the engine always has one selected.
    /// </summary>
    public class SoftwareVideoDevice : BaseVideoDriver
    {
        Stopwatch mClock = new Stopwatch();
        TimeSpan mSyncedTime;

        public override TimeSpan CurrentTime
        {
            get { return mSyncedTime + mClock.Elapsed; }
        }

        public override event EventOnVideoBuffer OnBufferUpdate;

        public override void Start()
        {
            mClock.Start();
        }

        public override void Stop()
        {
            mClock.Stop();
        }

        public override void SyncNanoSeconds(double nanoSeconds)
        {
            mSyncedTime = TimeSpan.FromTicks((long)(nanoSeconds / 100.0));
            bool running = mClock.IsRunning;
            mClock.Reset();
            if (running)
            {
                mClock.Start();
            }
        }

        /// <summary>
        /// There are no frames to preview.
        /// </summary>
        public override void SetPreviewOutput(IVideoPreviewer previewer)
        {
        }

        public override void Dispose()
        {
            Stop();
        }
    }
}
