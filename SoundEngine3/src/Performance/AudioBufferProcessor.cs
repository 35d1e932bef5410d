/*
 * Runs a background thread that renders audio ahead of playback. Each pass clears a work buffer,
 * asks the BufferNeeded handler to fill it, copies it into a pooled buffer and queues that copy.
 * GetBuffer, called from the consumer side, takes the oldest copy into the caller's buffer and
 * returns it to the pool. Both sides touch the queue under lock(this). Two manual-reset events
 * link them: one holds the thread until Config has sized the buffers, and the other pauses it once
 * the queue is full. Config must come before Start, because it throws while a thread exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharpDepend;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DataTypes;

namespace SoundEngine3.Performance
{
    public class AudioBufferProcessor : IDisposable
    {
        IThread mThread;
        /// <summary>
        /// Pause signal for the producer. GetBuffer sets it when the queue runs low, and Stop and
        /// Dispose set it so that a paused thread can exit.
        /// </summary>
        ManualResetEvent mResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// The thread waits on this once, before its first render. Config sets it, and so do Stop
        /// and Dispose.
        /// </summary>
        ManualResetEvent mResetEventInit = new ManualResetEvent(false);
        readonly string mThreadName;
        Queue<BaseAudioBuffer> mOutputs = new Queue<BaseAudioBuffer>();
        Pool<BaseAudioBuffer> outputPool = new Pool<BaseAudioBuffer>();
        BaseAudioBuffer output;

        public event EventOnBuffer BufferNeeded;
        public int QueuedBuffers { get { return mOutputs.Count; } }

        /// <summary>
        /// if (QueuedBuffers > MaxBuffers) RenderNeedData = false;
        /// </summary>
        public int MaxBuffers = 2;

        /// <summary>
        /// if (QueuedBuffers < MinBuffers) RenderNeedData = true;
        /// </summary>
        public int MinBuffers = 1;

        public AudioBufferProcessor(string threadName)
        {
            this.mThreadName = "SoundEngine buffering thread (" + threadName + ")";
            output = new BaseAudioBuffer(this);
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            if (mThread != null)
                throw new Exception("Can not start AudioBufferProcessor twice.");

            IsStarted = true;
            mThread = Manager.ThreadManager.CreateThread(mThreadName, new Action(ThreadRun));
            mThread.Start();
        }

        void ThreadRun()
        {
            // Lets the pool build new buffers tied to this processor when it runs empty.
            outputPool.ManualCreateInstance += OutputPool_ManualCreateInstance;

            mResetEventInit.WaitOne();
            while (mThread != null)
            {
                output.Clear();
                // The handler renders straight into the shared work buffer, and the loop then
                // copies the result out, so the same buffer is reused on every pass.
                BufferNeeded(output);

                lock (this)
                {
                    var cp = outputPool.GetObject();
                    cp.Set(output);
                    mOutputs.Enqueue(cp);
                }

                // With MaxBuffers 2, the thread pauses after queuing a third buffer. Consumers
                // then take the queue down to 2, then 1, then 0, and GetBuffer wakes the thread
                // when the count drops below MinBuffers 1.
                if (QueuedBuffers > MaxBuffers)
                {
                    mResetEvent.WaitOne();
                    // The event is manual-reset, so it has to be reset here or every later wait
                    // would return at once.
                    mResetEvent.Reset();
                }
            }

            outputPool.ManualCreateInstance -= OutputPool_ManualCreateInstance;
        }

        public void GetBuffer(BaseAudioBuffer output)
        {
            // A quick check without the lock. The count is checked again under the lock before
            // anything is dequeued.
            if (QueuedBuffers == 0) return;
            lock (this)
            {
                if (mOutputs.Count > 0)
                {
                    var get = mOutputs.Dequeue();
                    output.Set(get);
                    outputPool.ReleaseObject(get);
                }
                if (QueuedBuffers < MinBuffers)
                    mResetEvent.Set();
            }
        }

        BaseAudioBuffer OutputPool_ManualCreateInstance()
        {
            return new BaseAudioBuffer(this);
        }

        public void Config(int outputChannels, int bufferSize)
        {
            if (mThread != null)
                throw new Exception("Can not config AudioBufferProcessor while it is running.");

            lock (this)
            {
                // Resizes the work buffer, the queued buffers and the pooled buffers together, so
                // that every copy matches the new channel count and buffer size.
                output.SetChannels(outputChannels, bufferSize);

                foreach (var i in this.mOutputs)
                    i.SetChannels(outputChannels, bufferSize);

                foreach (var i in outputPool.All)
                    i.SetChannels(outputChannels, bufferSize);

            }

            mResetEventInit.Set();
        }

        public void Stop()
        {
            if (mThread == null)
                throw new Exception("Can not stop AudioBufferProcessor that is not extarted.");

            // Clearing mThread first makes the loop condition fail once the thread wakes. Both
            // events are set because the thread may be blocked on either one.
            var thread = mThread;
            mThread = null;
            mResetEventInit.Set();
            mResetEvent.Set();
            thread.Join();
            IsStarted = false;
        }

        public void Dispose()
        {
            // Works like Stop, but it does not throw when the processor was never started, and it
            // leaves IsStarted unchanged.
            var thread = mThread;

            mThread = null;
            mResetEvent.Set();
            mResetEventInit.Set();

            if (thread != null)
                thread.Join();

        }
    }
}
