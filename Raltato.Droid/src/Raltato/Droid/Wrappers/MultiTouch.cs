/*
 * Collects Android touch events into shared pending tables and hands each polled control only the
 * touches that belong to it. The platform side calls AddTouchInfo, which sorts each pointer action
 * into down, move or up tables keyed by pointer id. When the first MultiTouch ever created is
 * polled through GetState, it drains those tables into one shared list, and every other instance
 * reuses that list, so the first instance must be polled before the others each frame. A control
 * claims a touch id when a press lands inside its bounds and keeps reporting that id, in its own
 * coordinates, until release.
 */
using System.Collections.Generic;

using SharpDepend;
using SharpDepend.Classes;
using Android.Views;
using SharpDepend.Datatypes;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using RaltaTo.Classes;

using Rectangle = Xamarin.Forms.Rectangle;
using View = Xamarin.Forms.View;

namespace Raltato.Droid.Wrappers
{
    class MultiTouchManager : IMultiTouchManager
    {
        /// <summary>
        /// Shared by every MultiTouch and overwritten by each new manager; it is passed to the
        /// bounds helper when element bounds are computed.
        /// </summary>
        internal static float ScaleFactor;
        public MultiTouchManager(float scaleFactor)
        {
            ScaleFactor = scaleFactor;
        }
                
        public IMultiTouch CreateMultiTouch<T>(T onUIElement)
        {
            return new MultiTouch(onUIElement as View, string.Empty);
        }           
        
        internal class MultiTouch : IMultiTouch, ITouchControl
        { 
            View mElement;
            string mTag;
            /// <summary>
            /// The first instance constructed; only it drains the pending tables, and it is never
            /// replaced.
            /// </summary>
            static MultiTouch sFirstInstance;
            
            /// <summary>
            /// Pending events since the last drain, at most one entry per pointer id in each table,
            /// so a later event of the same kind replaces or folds into the earlier one.
            /// </summary>
            static Dictionary<int, TouchLocation> mTouchDown = new Dictionary<int, TouchLocation>();
            static Dictionary<int, TouchLocation> mTouchMove = new Dictionary<int, TouchLocation>();
            static Dictionary<int, TouchLocation> mTouchUp = new Dictionary<int, TouchLocation>();

            public MultiTouch(View element, string tag)
            {
                mElement = element;
                mTag = tag;

                if (sFirstInstance == null)
                {
                    sFirstInstance = this;
                }
            }
                        
            /// <summary>
            /// Down and PointerDown become presses, Move becomes a move, and Up, Cancel and
            /// PointerUp become releases, so a cancelled touch ends exactly like a lifted finger;
            /// Outside and any other action is dropped.
            /// </summary>
            static internal void AddTouchInfo(int touchId, float x, float y, MotionEventActions touchState)
            {
                switch (touchState)
                {
                    case MotionEventActions.Down:
                    case MotionEventActions.PointerDown:
                        TouchDown(new TouchLocation(touchId, x, y, TouchLocationState.Pressed) { IsMouse = false, MouseButton = MouseButton.None, MouseWheel = 0, X = x, Y = y });
                        break;
                    case MotionEventActions.Move:
                        TouchMove(new TouchLocation(touchId, x, y, TouchLocationState.Move) { IsMouse = false, MouseButton = MouseButton.None, MouseWheel = 0, X = x, Y = y });
                        break;
                    case MotionEventActions.Up:                    
                    case MotionEventActions.Cancel:
                    case MotionEventActions.PointerUp:
                        TouchUp(new TouchLocation(touchId, x, y, TouchLocationState.Released) { IsMouse = false, MouseButton = MouseButton.None, MouseWheel = 0, X = x, Y = y });
                        break;
                    case MotionEventActions.Outside:
                    default:
                        break;
                }
            }                
                        
            static TouchLocation TouchDown(TouchLocation touch)
            {
                touch.State = TouchLocationState.Pressed;

                if (!mTouchDown.ContainsKey(touch.ID))
                {
                    mTouchDown.Add(touch.ID, touch);
                }
                else
                {
                    // A second down for an id already pressed in this poll is recorded as a move,
                    // so the first press is kept and the newer position still arrives.
                    if (mTouchDown[touch.ID].State == TouchLocationState.Pressed)
                    {
                        TouchMove(touch);
                    }
                    else
                    {
                        mTouchDown[touch.ID] = touch;
                    }
                }
                return touch;
            }
            
            static void TouchMove(TouchLocation touch)
            {
                touch.State = TouchLocationState.Move;
                // A later move of an id within one poll replaces the earlier move. Its waiting press
                // is kept, so the press still reaches the controls.
                if (!mTouchMove.ContainsKey(touch.ID))
                {
                    mTouchMove.Add(touch.ID, touch);
                }
                else
                {
                    mTouchMove[touch.ID] = touch;
                }
            }
            
            static void TouchUp(TouchLocation touch)
            {
                touch.State = TouchLocationState.Released;
                // A repeated release of an id within one poll keeps only the latest position.
                if (!mTouchUp.ContainsKey(touch.ID))
                {
                    mTouchUp.Add(touch.ID, touch);
                }
                else
                {
                    mTouchUp[touch.ID] = touch;
                }
            }

            static FastStructList<TouchLocation> sCollection;
            Dictionary<int, int> current = new Dictionary<int, int>();

            Dictionary<int, FastStructList<TouchLocation>> mPreArrays = new Dictionary<int, FastStructList<TouchLocation>>();
            Dictionary<int, FastStructList<TouchLocation>> mPreArrays2 = new Dictionary<int, FastStructList<TouchLocation>>();
            /// <summary>
            /// Copies downs, then moves, then ups, so within a poll an id's press always comes
            /// before its move and release. Example: id 3 pressed and lifted between polls gives [3
            /// Pressed, 3 Released], letting a control claim and free it in one pass.
            /// </summary>
            FastStructList<TouchLocation> GetState2()
            {
                var capacity = mTouchDown.Count + mTouchMove.Count + mTouchUp.Count;

                FastStructList<TouchLocation> touches = null;

                // Lists are pooled by total event count, and the same list object comes back for
                // every poll with that count, so its contents hold only until the next drain.
                if (mPreArrays.ContainsKey(capacity))
                {
                    touches = mPreArrays[capacity];
                }
                else
                {
                    touches = new FastStructList<TouchLocation>(capacity);
                    touches.SetLength(capacity);

                    mPreArrays.Add(capacity, touches);
                }

                int i = -1;
                foreach (KeyValuePair<int, TouchLocation> trackedTouch in mTouchDown)
                {
                    touches[++i] = trackedTouch.Value;
                }
                foreach (KeyValuePair<int, TouchLocation> trackedTouch in mTouchMove)
                {
                    touches[++i] = trackedTouch.Value;
                }
                foreach (KeyValuePair<int, TouchLocation> trackedTouch in mTouchUp)
                {
                    touches[++i] = trackedTouch.Value;
                }                
                
                // Clearing after the copy delivers each event once; events arriving later wait for
                // the next drain.
                mTouchDown.Clear();
                mTouchMove.Clear();
                mTouchUp.Clear();
                                    
                return touches;
            }
                        
            /// <summary>
            /// Fills the caller's list with this control's touches for the current frame; instances
            /// other than the first read sCollection as left by the first instance's latest call.
            /// </summary>
            public void GetState(FastStructList<TouchLocation> touches)
            {
                touches.Clear();
                
                if (sFirstInstance == this)
                {
                    sCollection = GetState2();
                }

                if (sCollection.Count == 0) { return; }

                // A hidden control receives nothing, but it keeps any touches it has already
                // claimed until they are released.
                if (!XamarinFormsHelper.IsViewVisible(mElement))
                {
                    for (int i = 0; i < sCollection.Count; i++)
                    {
                        if (sCollection[i].State == TouchLocationState.Released) { current.Remove(sCollection[i].ID); }
                    }
                    return;
                }
                                
                var touchesArray = sCollection;
                var bounds = XamarinFormsHelper.GetAbsoluteBounds(mElement, ScaleFactor);

                for (int i = 0; i < touchesArray.Count; i++)
                {
                    var t = touchesArray[i];                    
                    // Only a press inside this control's bounds claims its id; moves and releases
                    // never claim, so a finger sliding in from elsewhere is ignored while a finger
                    // dragged out stays reported.
                    if (t.State == TouchLocationState.Pressed && IsInsideBound(bounds, t))
                    {
                        if (!current.ContainsKey(t.ID))
                        {
                            current.Add(t.ID, t.ID);
                        }
                    }

                    if (current.ContainsKey(t.ID))
                    {
                        // Coordinates become relative to the control's top-left: a touch at (150,
                        // 220) with bounds starting at (100, 200) is reported at (50, 20).
                        touches.Add(new TouchLocation(current[t.ID], t.X - bounds.Left, t.Y - bounds.Top, t.State));
                                                                        
                        if (t.State == TouchLocationState.Released)
                        {
                            // Releasing frees the id, so a later press with the same id must land
                            // inside again to be claimed.
                            current.Remove(t.ID);
                        }
                    }
                }
            }
            
            /// <summary>
            /// Edges are inclusive, so a touch exactly on Right or Bottom counts as inside.
            /// </summary>
            bool IsInsideBound(Xamarin.Forms.Rectangle bounds, TouchLocation location)
            {
                if (location.X >= bounds.Left && location.X <= bounds.Right)
                {
                    if (location.Y >= bounds.Top && location.Y <= bounds.Bottom)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
