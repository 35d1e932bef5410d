/*
 * Collects messages raised by the debug Log events and forwards them to the host's logger
 * interface. While Enable is on, CommonLog queues each message under a lock, from whatever thread
 * logs it. The core's GUI update handler drains the queue under the same lock and sends each entry
 * as an appended line. The same handler also sets several statistics reports.
 */
namespace ValraVo
{
    using System;
    using System.Collections.Generic;
    using RaltaTo.Core;
    using SoundEngine3.Debug;
    using Log = SoundEngine3.Debug.Log;
    using InstanceCounter = SoundEngine3.Debug.InstanceCounter;
using static SharpDepend.Manager;
using SharpDepend.Classes;
using SharpDepend;
    public class LoggerManager
    {
        /// <summary>
        /// Initial capacity given to the message queue.
        /// </summary>
        const int mMaxCapacity = 10000;
        int mNewLogs;
        RaltaToCore mCore;
        bool mEnable;
        int mLastTime;

        Queue<string> mMessageQueue = new Queue<string>(mMaxCapacity);

        public bool Enable
        {
            get { return mEnable; }
            set
            {
                // The GUI update handler is attached or detached only on a real change, so it is
                // never subscribed twice.
                if (mEnable != value)
                {
                    if (value)
                        mCore.OnGUIUpdate += RaltaToApplication_OnGUIUpdate;
                    else
                        mCore.OnGUIUpdate -= RaltaToApplication_OnGUIUpdate;


                }

                mEnable = value;
            }
        }
        public LoggerManager(RaltaToCore core)
        {
            mCore = core;
            Log.OnDebug += new Action<object, string>(CommonLog);
            Log.OnCritical += new Action<object, string>(CommonLog);
            Log.OnError += new Action<object, string>(CommonLog);
            Log.OnWarning += new Action<object, string>(CommonLog);
            // mEnable is already false here, so this subscribes nothing.
            Enable = false;
        }

        void RaltaToApplication_OnGUIUpdate()
        {
            lock (this)
            {
                if (mNewLogs > 0)
                {
                    // The counter only signals that something arrived since the last drain; it is
                    // cleared before draining.
                    mNewLogs = 0;

                    while (mMessageQueue.Count > 0)
                        RaiseOnLog("Log", LogState.Append, mMessageQueue.Dequeue());

                }
            }

            int now = Environment.TickCount;

            // Statistics are set only when the previous GUI update came less than 1000 ms earlier;
            // mLastTime is taken on every call.
            if (now - mLastTime < 1000)
            {
                RaiseOnLog("InstanceCounter", LogState.Set, InstanceCounter.ReportStatistic());
                RaiseOnLog("ProfilerStatistics", LogState.Set, ProfilerStatistics.GetListsInfoAsText());
                RaiseOnLog("Touch statistics", LogState.Set, TouchManager.Instance.ReportState());
                RaiseOnLog("Memory", LogState.Set, MyClass.Report(EnviromentStatisticsManager.EnviromentStatistics));
            }

            mLastTime = now;
        }

        public void CommonLog(object sender, string message)
        {
            // Every log written in the program is handed on to the library wide debug log.
            ValraVo.Debug.ZSDebug.Log(message);

            // Messages logged while disabled are dropped here and reach only the debug log.
            if (Enable)
            {
                lock (this)
                {
                    // A null sender is tagged "Global"; otherwise the sender's type name prefixes
                    // the message.
                    if (sender == null)
                        mMessageQueue.Enqueue("Global: " + message + '\n');
                    else
                        mMessageQueue.Enqueue(sender.GetType().Name + ": " + message + '\r');

                    mNewLogs++;
                }
            }
        }

        void RaiseOnLog(string category, LogState logState, string log)
        {
            mCore.ZSController.HostApplication.LoggerInterface.CommonLog(category, logState, log);
        }

    }
}
