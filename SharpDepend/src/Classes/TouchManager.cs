/*
 * Polls touch input and routes it to registered listeners, each registered against one
 * ITouchControl. Every 20 milliseconds a GUI timer tick asks each controller for its current
 * touches and passes them to one Mapper per listener. The Mapper turns the controller's touch IDs
 * into small per-listener IDs and calls the matching OnMouse method. Listeners can be disabled
 * without unregistering, and in DebugMode each tick's touches are also written to a text report.
 */
using System;
using SharpDepend.Datatypes;
using System.Collections.Generic;
using System.Text;

namespace SharpDepend.Classes
{
    public class TouchManager
    {
        /// <summary>
        /// Pairs one listener with the controller it was registered for and keeps that listener's
        /// touch ID mapping.
        /// </summary>
        private class Mapper : IEquatable<ITouchListener>, IComparable<ITouchListener>
        {
            /// <summary>
            /// Maps the controller's touch ID to the ID the listener sees; an entry exists from a
            /// press until its release or any other non-move, non-hover state.
            /// </summary>
            private Dictionary<int, int> mTouchIds;
            public readonly ITouchListener Listener;
            public readonly ITouchControl Controller;

            public Mapper(ITouchListener listener, ITouchControl controller)
            {
                if (listener == null) throw new ArgumentNullException("listener");

                mTouchIds = new Dictionary<int, int>();
                Listener = listener;
                Controller = controller;
            }

            public static bool operator ==(Mapper left, ITouchListener right)
            {
                // Matches a mapper against a listener through its Listener field; registration and
                // unregistration use this to find a listener's mapper.
                return left.Listener == right;
            }

            public static bool operator !=(Mapper left, ITouchListener right)
            {
                return left.Listener != right;
            }

            public bool Equals(ITouchListener other)
            {
                return Listener == other;
            }

            public int CompareTo(ITouchListener other)
            {
                return Listener.GetHashCode() - other.GetHashCode();
            }

            private int GetUniqueTouchId()
            {
                // Returns the lowest non-negative ID not currently handed out, so with 0 and 2 in
                // use the next press gets 1.
                int uniqueId = 0;
                while (mTouchIds.ContainsValue(uniqueId)) uniqueId++;

                return uniqueId;
            }

            public void Update(FastStructList<TouchLocation> touches)
            {
                // touchCount is the number of touches in the whole frame, whatever their state,
                // and every callback receives it.
                int touchCount = touches.Count;
                for (int i = 0; i < touchCount; i++)
                {
                    var touch = touches[i];
                    var touchId = touch.ID;

                    if (touch.State == TouchLocationState.Pressed)
                    {
                        int listenerTouchId = int.MinValue;
                        // A repeated press for an ID already mapped keeps its earlier listener ID.
                        if (mTouchIds.ContainsKey(touchId))
                        {
                            listenerTouchId = mTouchIds[touchId];
                        }
                        else
                        {
                            listenerTouchId = GetUniqueTouchId();
                            mTouchIds.Add(touchId, listenerTouchId);
                        }

                        Listener.OnMouseDown(ref touch, listenerTouchId, touchCount);
                    }
                    else if (touch.State == TouchLocationState.Moved)
                    {
                        // Moves for touches whose press this mapper never saw are dropped.
                        if (mTouchIds.ContainsKey(touchId))
                        {
                            int listenerTouchId = mTouchIds[touchId];

                            Listener.OnMouseMove(ref touch, listenerTouchId, touchCount);
                        }
                    }
                    else if (touch.State == TouchLocationState.Released)
                    {
                        if (mTouchIds.ContainsKey(touchId))
                        {
                            int listenerTouchId = mTouchIds[touchId];
                            // The mapping is removed before OnMouseUp, so a later press in the
                            // same frame can already reuse the ID.
                            mTouchIds.Remove(touchId);

                            Listener.OnMouseUp(ref touch, listenerTouchId, touchCount);
                        }
                    }
                    else if (touch.State == TouchLocationState.Hovering)
                    {
                        // Hover passes the controller's raw ID, not a mapped one.
                        Listener.OnMouseHover(ref touch, touch.ID, touchCount);
                    }
                    else
                    {
                        // Any other state ends the mapping silently; the only callback here is
                        // OnMouseWheel, for a mouse with a non-zero wheel value.
                        if (mTouchIds.ContainsKey(touchId))
                        {
                            int listenerTouchId = mTouchIds[touchId];
                            mTouchIds.Remove(touchId);
                        }

                        if (touch.IsMouse)
                        {
                            if (touch.MouseWheel != 0) Listener.OnMouseWheel(ref touch);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Listeners in this set stay registered but their mappers are not updated, so their
        /// mappings stay as they were until they are enabled again.
        /// </summary>
        private HashSet<ITouchListener> mDisabledListeners = new HashSet<ITouchListener>();

        /// <summary>
        /// One mapper list per controller; a listener appears at most once across all lists.
        /// </summary>
        private ListDictionary<ITouchControl, List<Mapper>> mTouchListeners;
        /// <summary>
        /// Set by the constructor, so it points to the most recently created TouchManager.
        /// </summary>
        public static TouchManager Instance { get; private set; }
        public bool DebugMode { get; set; }
        public int TouchCount { get; private set; }

        /// <summary>
        /// Reused buffer that each controller's GetState fills in turn during a tick.
        /// </summary>
        private FastStructList<TouchLocation> touches = new FastStructList<TouchLocation>();

        private StringBuilder mDebugReportSb;
        private IGuiTimer mTimer;

        public TouchManager(IGUITimerManager guiTimerManager)
        {
            mTouchListeners = new ListDictionary<ITouchControl, List<Mapper>>();

            mTimer = guiTimerManager.CreateTimer("Touch timer");
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            mTimer.Tick += application_OnGUIUpdate;
            mTimer.Start();
            mDebugReportSb = new StringBuilder();
            Instance = this;
        }

        private void application_OnGUIUpdate()
        {
            var debug = DebugMode;
            if (debug)
            {
                mDebugReportSb.Clear();
            }

            for (int iCtrl = 0; iCtrl < mTouchListeners.Count; iCtrl++)
            {
                var mapperList = mTouchListeners[iCtrl];

                // All mappers in a list share one controller, so the first one reads the state; a
                // list left empty by unregistering is skipped.
                if (mapperList.Count == 0) continue;
                mapperList[0].Controller.GetState(touches);
                // Overwritten for each controller, so after the tick it holds the count from the
                // last controller that has listeners.
                TouchCount = touches.Count;
                // With no touches, the mappers are not called at all for that controller.
                if (touches.Count > 0)
                {
                    if (debug)
                    {
                        for (int iTouch = 0; iTouch < touches.Count; iTouch++)
                        {
                            var v = touches[iTouch];

                            mDebugReportSb.AppendLine("ID: " + v.ID);
                            mDebugReportSb.AppendLine("State: " + v.State.ToString());
                            mDebugReportSb.AppendLine("X: " + v.X + ", Y: " + v.Y);
                        }
                    }

                    for (int i = 0; i < mapperList.Count; i++)
                    {
                        var v = mapperList[i];
                        if (!mDisabledListeners.Contains(v.Listener)) v.Update(touches);
                    }
                }
            }
        }

        public void EnableListener(ITouchListener listener, bool enable)
        {
            if (enable)
            {
                // Repeated calls have no further effect, because the set holds each listener once.
                mDisabledListeners.Remove(listener);
            }
            else
            {
                mDisabledListeners.Add(listener);
            }
        }

        public void RegisterTouchListener(ITouchListener listener, ITouchControl controller)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (controller == null) throw new ArgumentNullException("controller");

            // Searches every controller's list, so a listener already bound to another controller
            // is also rejected.
            foreach (var v in mTouchListeners)
            {
                for (int i = 0; i < v.Value.Count; i++)
                {
                    if (v.Value[i] == listener)
                        throw new Exception("Listener already exist in a controller. It must be removed first.");
                }
            }

            // A controller's list is created on its first registration and kept even after it
            // becomes empty.
            if (!mTouchListeners.ContainsKey(controller)) mTouchListeners.Add(controller, new List<Mapper>());
            mTouchListeners[controller].Add(new Mapper(listener, controller));
        }

        public void UnregisterTouchListener(ITouchListener listener, ITouchControl controller)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (controller == null) throw new ArgumentNullException("controller");
            if (!mTouchListeners.ContainsKey(controller)) throw new ArgumentOutOfRangeException("Controller not found.");

            List<Mapper> list = mTouchListeners[controller];

            bool listenerMissing = true;
            for (int i = 0; i < list.Count; i++)
            {
                var v = list[i];
                if (v == listener)
                {
                    listenerMissing = false;
                    list.Remove(v);
                    break;
                }
            }
            // A missing controller and a listener not found under that controller both throw
            // ArgumentOutOfRangeException.
            if (listenerMissing) throw new ArgumentOutOfRangeException("Listener not found.");
        }

        public string ReportState()
        {
            // Returns the text gathered during the last tick that ran with DebugMode on; it is
            // empty when that tick saw no touches.
            if (DebugMode) return mDebugReportSb.ToString();
            else return "DebugMode is off.";
        }
    }
}
