/*
 * Delays outgoing MIDI against the stopwatch. SendMidiMessages stamps each message with the time
 * of the latest engine buffer start and queues it. A "Midi out" thread, started by the
 * constructor, waits on mWaiter, takes the messages that are due and hands them to
 * OnSendMidiMessages. The queue and the ready list are shared with that thread under mLocker, and
 * mWaiter stays set while the queue is non-empty.
 */
using SharpDepend;
using SoundEngine3.MIDI;
using System.Threading;
using System.Collections.Generic;
using SoundEngine3.MIDI.Meta;
using System;
namespace ValraVo.Misc
{
    public abstract class MidiDeviceExtendedBase : BaseMidiDevices
    {
        private IStopwatchManager mStopwatch;

        private IThread mOutputThread;

        private ManualResetEvent mWaiter = new ManualResetEvent(false);

        private List<TimeMessage> mMidiMessageOutQueue = new List<TimeMessage>();

        private List<TimeMessage> mReadyMessages = new List<TimeMessage>();

        private bool mDisposed;

        /// <summary>
        /// Stopwatch time of the last OnBufferBegin; 0 until the first buffer after
        /// SetSoundEngineLazy.
        /// </summary>
        private double mBufferNeededTimestamp;

        public MidiDeviceExtendedBase() : base()
        {
            mStopwatch = Manager.StopwatchManager;

            StartOutputThread();
        }

        public override void SetSoundEngineLazy(SoundEngine3.SoundEngineContext engine)
        {
            base.SetSoundEngineLazy(engine);

            engine.OnBufferBegin += Engine_OnBuffer;
        }

        void Engine_OnBuffer()
        {
            mBufferNeededTimestamp = mStopwatch.TickTime;
        }

        public override void SendMidiMessages(List<MidiMessage> messages, int port)
        {
            lock (mLocker)
            {
                if (messages.Count > 0)
                {
                    foreach (MidiMessage message in messages)
                    {
                        mMidiMessageOutQueue.Add(new TimeMessage(message, port, mBufferNeededTimestamp));
                    }
                    // Wakes the output thread; the event stays set until the queue drains.
                    mWaiter.Set();
                }
            }
        }

        public override void Dispose()
        {
            // Setting the event lets a thread blocked in WaitOne return so the loop can see
            // mDisposed.
            mWaiter.Set();
            mDisposed = true;
        }

        private void StartOutputThread()
        {
            mOutputThread = Manager.ThreadManager.CreateThread("Midi out", new Action(() =>
            {
                while (!mDisposed)
                {
                    ProcessMidiOut();   
                }

                mWaiter.Dispose();
            }));

            mOutputThread.Start();
        }

        private List<TimeMessage> GetReadyMidiMessage()
        {
            mWaiter.WaitOne();

            lock (mLocker)
            {
                mReadyMessages.Clear();
                for (int i = 0; i < mMidiMessageOutQueue.Count; i++)
                {
                    TimeMessage message = mMidiMessageOutQueue[i];

                    double created = message.BufferTime;
                    double timestamp = SoundEngineContext.Samples_To_MS(message.Message.DeltaFrame);

                    double messageTimestamp = created + timestamp;

                    double maxTimeRange = SoundEngineContext.Samples_To_MS(SoundEngineContext.BufferSize);

                    double check = mStopwatch.TickTime;

                    // A message is due one buffer range after its offset inside the buffer: with
                    // created 1000, an offset of 10 and a range of 12, it is released once
                    // TickTime reaches 1022.
                    if (messageTimestamp - check + maxTimeRange <= 0)
                    {
                        mReadyMessages.Add(message);
                        // Decrementing i keeps the loop on the element that moved into this slot.
                        mMidiMessageOutQueue.RemoveAt(i--);
                    }
                }

                if (mMidiMessageOutQueue.Count == 0)
                {
                    // With nothing queued, the next WaitOne blocks instead of looping.
                    mWaiter.Reset();
                }
            }

            // The same list is cleared on every call, so its contents hold only until the next
            // call.
            return mReadyMessages;
        }

        public void ProcessMidiOut()
        {
            List<TimeMessage> messages = GetReadyMidiMessage();

            foreach (TimeMessage message in messages)
            {
                OnSendMidiMessages(message);
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every instance of every derived device.
        /// </summary>
        private static object mLocker = new object();
    }
}
