// Stand-in for Android.Media.AudioTrack (Mono.Android): a PCM output with no speaker behind it. It
// accepts the written buffers and plays them out at the sample rate, so Write waits while its
// buffer is full, as a device does.
using System;
using System.Diagnostics;
using System.Threading;

namespace Android.Media
{
    public class AudioTrack : Java.Lang.Object
    {
        readonly object mLock = new object();
        readonly Stopwatch mClock = new Stopwatch();
        readonly int mSampleRate;
        readonly int mFrameBytes;
        readonly long mBufferFrames;
        long mWrittenFrames;
        long mPlayedFrames;
        long mLastTick;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            mSampleRate = sampleRateInHz;
            mFrameBytes = (channelConfig == ChannelOut.Stereo ? 2 : 1) * (audioFormat == Encoding.Pcm8bit ? 1 : 2);
            mBufferFrames = bufferSizeInBytes / mFrameBytes;
            PlayState = PlayState.Stopped;
        }

        public PlayState PlayState { get; private set; }

        public void Play()
        {
            lock (mLock)
            {
                PlayState = PlayState.Playing;
                mLastTick = mClock.ElapsedMilliseconds;
                mClock.Start();
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                PlayState = PlayState.Stopped;
                mClock.Stop();
            }
        }

        public void Flush()
        {
            lock (mLock)
            {
                mPlayedFrames = mWrittenFrames;
            }
        }

        public void Release()
        {
            Stop();
        }

        /// <summary>
        /// Returns the bytes taken; while playing, it first waits until they fit in the buffer.
        /// </summary>
        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            long frames = sizeInBytes / mFrameBytes;
            while (true)
            {
                long excess;
                lock (mLock)
                {
                    UpdatePlayed();
                    excess = mWrittenFrames + frames - mPlayedFrames - mBufferFrames;
                    if (excess <= 0 || PlayState != PlayState.Playing)
                    {
                        mWrittenFrames += frames;
                        return sizeInBytes;
                    }
                }
                Thread.Sleep((int)Math.Max(1, excess * 1000 / mSampleRate));
            }
        }

        /// <summary>
        /// The device plays what was written at the sample rate and stalls when it runs out.
        /// </summary>
        void UpdatePlayed()
        {
            long now = mClock.ElapsedMilliseconds;
            mPlayedFrames = Math.Min(mWrittenFrames, mPlayedFrames + (now - mLastTick) * mSampleRate / 1000);
            mLastTick = now;
        }
    }
}
