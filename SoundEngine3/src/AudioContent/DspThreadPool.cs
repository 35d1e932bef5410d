/*
 * Runs DSP plugin instances on one dedicated background thread per pool and reports each
 * completion to a ThreadedProcessor. AddPost hands a plugin to the pool's RunningThread, which
 * queues it under a lock and wakes the thread's loop. The loop moves queued items to a private
 * queue, calls ProcessOutput on each, and counts down the processor's pending total. Start must
 * run before AddPost has any effect; Stop or Dispose ends the loop, and later posts are dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static SharpDepend.Manager;
using SoundEngine3.DspPlugins;

namespace SoundEngine3.AudioContent
{
    public sealed class DspThreadPool : IDisposable
    {
        private class RunningThread : IDisposable
        {
            /// <summary>
            /// Filled by AddPost under lock(this). The loop moves its contents into mMethods so
            /// plugins run without holding the lock.
            /// </summary>
            private Queue<BaseDspPluginInstance> mMethodsDoubleBuffered;
            private Queue<BaseDspPluginInstance> mMethods;
            private ManualResetEvent mEvent;
            private bool mRunning;
            private string mName;
            private ThreadedProcessor mProcessor;

            internal RunningThread(string name, ThreadedProcessor processor)
            {
                this.mName = name;
                this.mProcessor = processor;

                mMethodsDoubleBuffered = new Queue<BaseDspPluginInstance>();
                mMethods = new Queue<BaseDspPluginInstance>();
                // Created signaled, so the loop's first pass goes straight through, finds nothing
                // queued and resets the event.
                mEvent = new ManualResetEvent(true);
                mRunning = true;
                ThreadManager.RunThread(name, new Action(ThreadLoop));
            }

            private void ThreadLoop()
            {
                // Kept in locals because Dispose sets mEvent to null, and the loop still needs the
                // event to wait on and to dispose at the end.
                var @event = mEvent;
                var methods = mMethods;
                if (@event == null) return;
                while (mRunning)
                {
                    @event.WaitOne();

                    lock (this)
                    {
                        if (mEvent == null) break;
                        while (mMethodsDoubleBuffered.Count > 0)
                        {
                            methods.Enqueue(mMethodsDoubleBuffered.Dequeue());
                        }
                        // Reset while the lock is still held. AddPost enqueues and sets under the
                        // same lock, so a post that arrives after the drain sets the event again
                        // and is never missed.
                        @event.Reset();
                    }

                    while (methods.Count > 0)
                    {
                        var dsp = methods.Dequeue();
                        if (dsp.SupportAudioProcessing)
                            dsp.ProcessOutput();

                        // report the processor that a dsp is done:
                        var processor = mProcessor;
                        // The count goes down even when a plugin skips processing, so the
                        // processor's total still reaches zero and wakes WaitUntilDone.
                        lock (processor)
                        {
                            processor.mCount--;
                            if (processor.mCount == 0)
                                processor.mWaitAllEvent.Set();
                        }
                    }
                }

                // Disposed under the lock, so AddPost, which checks mEvent for null under the same
                // lock, cannot set the event after disposal.
                lock (this)
                {
                    @event.Dispose();
                }
            }

            internal void AddPost(BaseDspPluginInstance method)
            {
                lock (this)
                {
                    if (mEvent == null) return;
                    mMethodsDoubleBuffered.Enqueue(method);
                    mEvent.Set();
                }
            }

            /// <summary>
            /// Clearing mRunning and setting the event lets the loop leave its wait; it leaves the
            /// loop at the null check.
            /// </summary>
            public void Dispose()
            {
                lock (this)
                {
                    mRunning = false;

                    var @event = mEvent;
                    mEvent = null;
                    @event.Set();
                }
            }
        }

        private RunningThread mRunning;
        private string mName;
        private ThreadedProcessor mProcessor;

        public DspThreadPool(string name, ThreadedProcessor processor)
        {
            this.mName = name;
            this.mProcessor = processor;
        }

        public void Start()
        {
            lock (this)
            {
                mRunning = new RunningThread(mName, mProcessor);
            }
        }

        public void Stop()
        {
            var running = mRunning;
            // Clearing the field first makes later AddPost calls on this pool do nothing.
            mRunning = null;
            if (running != null)
                running.Dispose();
        }

        public void AddPost(BaseDspPluginInstance method)
        {
            var running = mRunning;
            if (running != null)
                running.AddPost(method);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
