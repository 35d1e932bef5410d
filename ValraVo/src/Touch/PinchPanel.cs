/*
 * Turns touch or mouse input into a pan and zoom kept in the public Position and Scale, and raises
 * click and long-click events. The first move event for a touch id is handled as a press: it
 * records where the finger started and restarts the gesture through PinchStart. Later moves call
 * PinchMove, which derives a per-axis scale factor from how the gap between two points changed,
 * plus a translation that keeps content under the fingers. Only ids 0 and 1 drive the gesture. The
 * long click is timed by polling on the application's GUI update event, which the constructor
 * subscribes to.
 */
using System;
using System.Collections.Generic;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using ValraVo.Touch.Events;
namespace ValraVo.Touch
{
    public class PinchPanel : ITouchListener
    {
        public PinchPanel(IValraVoApplication application)
        {
            Movable = true;
            MovableX = true;
            MovableY = true;
            mApplication = application;
            mApplication.Core.OnGUIUpdate += mApplication_OnGUIUpdate;
            m_area = new Vector4(0.0f, 0.0f, 1f, 1f);
            Position = new Vector2();
            Scale = new Vector2(1, 1);
            // A long click needs 500 ms held still, and movement must exceed 1 px from the gesture
            // start before Position or Scale change.
            LongClickInterval = 500;
            SetBeginPinchSensitive(1);
        }
        private IValraVoApplication mApplication;
        #region Variables
        private Vector4 m_area;
        private bool m_firstTouchFirst;
        /// <summary>
        /// The m_touch_N_x/y fields hold where each finger went down, the _move fields its latest
        /// position, and the _move_last fields the sorted points from the previous PinchStart or
        /// PinchMove.
        /// </summary>
        private double m_touch_1_x;
        private double m_touch_1_y;
        private int m_touch_1_y_id;
        private double m_touch_2_x;
        private double m_touch_2_y;
        private double m_touch_1_x_move;
        private double m_touch_1_y_move;
        private double m_touch_2_x_move;
        private double m_touch_2_y_move;
        private double m_touch_1_x_move_last;
        private double m_touch_1_y_move_last;
        private double m_touch_2_x_move_last;
        private double m_touch_2_y_move_last;
        /// <summary>
        /// True while two fingers are pinching. It blocks the click and makes the next one-finger
        /// move restart the gesture.
        /// </summary>
        private bool m_isUsingPinch;
        private double p_x;
        private double p_y;
        /// <summary>
        /// Pixels the first point must move from the gesture origin before a drag or pinch is
        /// applied; at 0 or less every move is applied.
        /// </summary>
        private double m_beginPinchSens;
        public event EventOnClick OnClick;
        public event EventOnClick OnLongClick;
        public event EventOnTouchMove OnLongClickMove;
        #endregion
        #region Events
        /// <summary>
        /// A press that has lasted longer than LongClickInterval without counting as moved raises
        /// OnLongClick once, at the first finger's start point; the -1 sentinel then stops the
        /// timer.
        /// </summary>
        private void mApplication_OnGUIUpdate()
        {
            if (mLongClickStartTime > -1 &&
                Environment.TickCount - mLongClickStartTime > LongClickInterval
                && !mTouchWasMoved)
            {
                if (OnLongClick != null)
                {
                    OnLongClick(this, m_touch_1_x, m_touch_1_y, m_touch_1_y_id);
                }
                mLongClickStartTime = -1;
            }
        }
        /// <summary>
        /// Records a finger's start and restarts the gesture from the current points so Position
        /// does not jump. Only ids 0 and 1 take part; other ids only clear the moved flag. A second
        /// finger cancels the long click.
        /// </summary>
        public bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            mTouchWasMoved = false;
            if (touchCount == 1)
            {
                m_isUsingPinch = false;
            }
            var point_x_move = location.X;
            var point_y_move = location.Y;

            if (Movable)
            {
                if (id == 0)
                {
                    // Finger 2's latest position becomes its new start, so a pinch restarted by
                    // finger 1 uses where finger 2 actually is.
                    m_touch_2_x = m_touch_2_x_move;   // 2 - transfer old point to new
                    m_touch_2_y = m_touch_2_y_move;

                    m_touch_1_x_move = m_touch_1_x = point_x_move;   // 1 - move it to touched position regardless if finger is moved on screen or not
                    m_touch_1_y_move = m_touch_1_y = point_y_move;


                    m_touch_1_y_id = id;

                    mLongClickStartTime = Environment.TickCount;


                    if (touchCount == 1)
                    {
                        // With one finger both points coincide, so the gesture is a plain drag
                        // with a scale factor of 1.
                        PinchStart(point_x_move, point_y_move, point_x_move, point_y_move); // initial pinch
                    }
                    else
                    {
                        CheckPinch(m_touch_1_x, m_touch_1_y, m_touch_2_x, m_touch_2_y);

                        // When the fingers are nearly aligned on one axis, finger 2 is moved onto
                        // finger 1's coordinate there. That makes the gap on that axis zero, so
                        // GetScaleFactor2 keeps that axis at 1.
                        if (LockPinchX)
                        {
                            m_touch_2_y_move = m_touch_2_y = m_touch_1_y;
                        }
                        if (LockPinchY)
                        {
                            m_touch_2_x_move = m_touch_2_x = m_touch_1_x;
                        }
                        PinchStart(m_touch_1_x, m_touch_1_y, m_touch_2_x, m_touch_2_y); // initial pinch
                    }

                }
                else if (id == 1)
                {
                    m_touch_1_x = m_touch_1_x_move;  // 1 - transfer old point to new
                    m_touch_1_y = m_touch_1_y_move;


                    m_touch_2_x_move = m_touch_2_x = point_x_move;  // 2 - move it to touched position regardless if finger is moved on screen or not
                    m_touch_2_y_move = m_touch_2_y = point_y_move;

                    CheckPinch(m_touch_1_x, m_touch_1_y, m_touch_2_x, m_touch_2_y);

                    if (LockPinchX)
                    {
                        m_touch_2_y_move = m_touch_2_y = m_touch_1_y;
                    }
                    if (LockPinchY)
                    {
                        m_touch_2_x_move = m_touch_2_x = m_touch_1_x;
                    }
                        PinchStart(m_touch_1_x, m_touch_1_y, m_touch_2_x, m_touch_2_y); // initial pinch
                }
            }
            if (touchCount > 1)
            {
                mLongClickStartTime = -1;
            }
            return true;
        }
        /// <summary>
        /// Locks an axis when the fingers are under 100 px apart on the other one. Example: at
        /// (300,100) and (350,500) the x gap of 50 sets LockPinchY, so x2 becomes 300, while the y
        /// gap of 400 leaves LockPinchX clear; only Y then scales.
        /// </summary>
        private void CheckPinch(double x1, double y1, double x2, double y2)
        {

            LockPinchY = false;
            LockPinchX = false;
            if (Math.Abs(x1 - x2) < 100)
            {
                LockPinchY = true;
            }

            if (Math.Abs(y1 - y2) < 100)
            {
                LockPinchX = true;
            }
        }
        /// <summary>
        /// The first move for an id, at startup or after its up event, is handled as a press and
        /// moves nothing; OnMouseUp sets the entry back to true.
        /// </summary>
        public void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            if (!m_mouse_first_down.ContainsKey(id))
            {
                m_mouse_first_down.Add(id, true);
            }
            if (m_mouse_first_down[id])
            {
                OnMouseDown(ref location, id, touchCount);
                m_mouse_first_down[id] = false;
                return;
            }
            var point_x_move = location.X;
            var point_y_move = location.Y;
            if (Movable)
            {
                if (touchCount == 1)
                {
                    if (id == 0)
                    {
                        m_touch_1_x_move = point_x_move;
                        m_touch_1_y_move = point_y_move;
                    }
                    else if (id == 1)
                    {
                        m_touch_2_x_move = point_x_move;
                        m_touch_2_y_move = point_y_move;
                        if (LockPinchX)
                        {
                            m_touch_2_y_move = m_touch_1_y_move;
                        }
                        if (LockPinchY)
                        {
                            m_touch_2_x_move = m_touch_1_x_move;
                        }
                    }

                    // When a pinch has just lost its second finger, the gesture restarts at the
                    // remaining finger so the view does not jump by the gap between the fingers.
                    if (m_isUsingPinch)
                    {
                        m_isUsingPinch = false;
                        PinchStart(point_x_move, point_y_move, point_x_move,
                                   point_y_move); // Zero pinch starting point - finger one survived, lets keep moving it.
                    }
                    else
                    {
                        // Both points are the same finger, so the scale stays 1 and Position
                        // follows the finger: going from (100,100) to (110,95) adds (10,-5).
                        PinchMove(point_x_move, point_y_move, point_x_move, point_y_move); // pinch with one finger.
                    }
                }
                else if (touchCount >= 2)
                {
                    // With two fingers, finger 1's moves are only recorded; the pinch is applied
                    // when finger 2 moves, using finger 1's latest position.
                    if (id == 0)
                    {
                        m_touch_1_x_move = point_x_move;
                        m_touch_1_y_move = point_y_move;
                    }
                    else if (id == 1)
                    {

                        m_isUsingPinch = true;
                        m_touch_2_x_move = point_x_move;
                        m_touch_2_y_move = point_y_move;
                        if (LockPinchX)
                        {
                            m_touch_2_y_move = m_touch_1_y_move;
                        }
                        if (LockPinchY)
                        {
                            m_touch_2_x_move = m_touch_1_x_move;
                        }
                        PinchMove(m_touch_1_x_move, m_touch_1_y_move, m_touch_2_x_move, m_touch_2_y_move);
                    }
                }
            }
        }
        /// <summary>
        /// A click is raised only for a press that neither passed the begin-pinch threshold nor
        /// took part in a pinch.
        /// </summary>
        public void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            m_mouse_first_down[location.ID] = true;
            if (!mTouchWasMoved && !m_isUsingPinch && OnClick != null)
            {
                OnClick(this, location.X, location.Y, location.ID);
            }
            mTouchWasMoved = false;
            mLongClickStartTime = -1;
        }
        #endregion
        #region Public methods
        public void SetBeginPinchSensitive(int pixels)
        {
            m_beginPinchSens = pixels;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Flip sorts the coordinates, so the stored points are the low and high corners on each
        /// axis rather than particular fingers. p_x and p_y mark the gesture origin for the
        /// sensitivity check.
        /// </summary>
        private
            void PinchStart(double x1, double y1, double x2, double y2)
        {
            Flip(ref x1, ref y1, ref x2, ref y2);
            m_touch_1_x_move_last = x1;
            m_touch_1_y_move_last = y1;
            m_touch_2_x_move_last = x2;
            m_touch_2_y_move_last = y2;
            p_x = x1;
            p_y = y1;


            //restart the pinch, so we don't jump unexpectedly to new position
        }
        /// <summary>
        /// The old_pos vectors are each point's movement since the last call. Example: the x points
        /// go from 100 and 200 to 90 and 210 with Position.X at 0. The gap goes from -100 to -120,
        /// a factor of 1.2. Each point's offset from Position (-100 and -200), scaled by 1.2 and
        /// added to its new point, gives -30 for both, so Position.X moves by -30 and Scale.X grows
        /// by 1.2.
        /// </summary>
        private void PinchMove(double x1, double y1, double x2, double y2)
        {
            Flip(ref x1, ref y1, ref x2, ref y2); // pass valid touch points


            var a = new Vector2(x1, y1);
            var b = new Vector2(x2, y2);
            var old_pos_a = new Vector2(x1 - m_touch_1_x_move_last, 
                                        y1 - m_touch_1_y_move_last);
            var old_pos_b = new Vector2(x2 - m_touch_2_x_move_last, 
                                        y2 - m_touch_2_y_move_last);

            var scaleFactor = GetScaleFactor2(a,b,old_pos_a,old_pos_b);
            var scaleDelta = GetTranslationDelta(a,b,old_pos_a,old_pos_b, Position, scaleFactor);

            var isMove = true;
            // Distance is measured from the gesture origin, not from the last call. Until the
            // first point is more than m_beginPinchSens away on either axis nothing changes; once
            // it is, mTouchWasMoved suppresses the click and the long click.
            if (m_beginPinchSens > 0)
            {
                var dx = x1 - p_x;
                var dy = y1 - p_y;
                if (Math.Abs(dx) > m_beginPinchSens || Math.Abs(dy) > m_beginPinchSens)
                {
                    mTouchWasMoved = true;
                }
                else
                {
                    isMove = false;
                }
            }
            if (isMove)
            {
                // When only one axis is movable, only that axis's scale and offset change; with
                // both off, nothing moves.
                if (MovableX && MovableY)
                {
                    Scale *= scaleFactor;
                    Position += scaleDelta;
                }
                else
                {
                    if (MovableX)
                    {
                        Scale.X *= scaleFactor.X;
                        Position.X += scaleDelta.X;
                    }
                    if (MovableY)
                    {
                        Scale.Y *= scaleFactor.Y;
                        Position.Y += scaleDelta.Y;
                    }
                }
            }

            // keep last coordinates
            m_touch_1_x_move_last = x1;
            m_touch_1_y_move_last = y1;
            m_touch_2_x_move_last = x2;
            m_touch_2_y_move_last = y2;
        }

        public bool Movable
        {
            get;
            set;
        }
        /// <summary>
        /// Zoom and drag
        /// </summary>
        public bool MovableX
        {
            get;
            set;
        }
        public bool MovableY
        {
            get;
            set;
        }

        /// <summary>
        /// Orders each axis on its own so that x1 ≤ x2 and y1 ≤ y2; the points (200,50) and
        /// (100,80) become (100,50) and (200,80).
        /// </summary>
        private static void Flip(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            if ((x1 > x2))
            {
                var aux = x2;
                x2 = x1;
                x1 = aux;
            }
            if ((y1 > y2))
            {
                var aux = y2;
                y2 = y1;
                y1 = aux;
            }
        }
        Vector2 scaleDelta = Vector2.One;
        
        
        private static Vector2 GetTranslationDelta(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2, Vector2 objectPos, double scaleFactor)
        {
            var _oldDragPoint1 = position1 - delta1;
            var _oldDragPoint2 = position2 - delta2;

            var drag1 = objectPos - _oldDragPoint1;
            var touchPos = position1;
            var newPos = touchPos + drag1 * scaleFactor;
            
            var drag2 = objectPos - _oldDragPoint2;
            var touchPos2 = position2;
            var newPos2 = touchPos2 + drag2 * scaleFactor;

            var nextpos = (newPos + newPos2) * 0.5;

            return nextpos - objectPos;
        }
        /// <summary>
        /// Scales each point's offset from objectPos by the factor, re-anchors it at the point's
        /// new position and averages the two results, so content under the fingers stays under
        /// them; returns the change from objectPos.
        /// </summary>
        private static Vector2 GetTranslationDelta(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2, Vector2 objectPos, Vector2 scaleFactor)
        {
            var _oldDragPoint1 = position1 - delta1;
            var _oldDragPoint2 = position2 - delta2;

            var drag1 = objectPos - _oldDragPoint1;
            var touchPos = position1;
            var newPos = touchPos + drag1 * scaleFactor;

            var drag2 = objectPos - _oldDragPoint2;
            var touchPos2 = position2;
            var newPos2 = touchPos2 + drag2 * scaleFactor;

            var nextpos = (newPos + newPos2) * 0.5;

            return nextpos - objectPos;
        }
        /// <summary>
        /// For each axis, divides the current gap between the points by their gap before this move.
        /// A zero gap now or before leaves that axis at 1, so a one-finger drag or a locked axis
        /// never scales and no division by zero occurs.
        /// </summary>
        private static Vector2 GetScaleFactor2(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2)
        {
            var startX = position1 - delta1;
            var moveX = position2 - delta2;

            var position1moveDelta = position1 - position2;
            var deltaDelta = startX - moveX;

            var scaleFactor = Vector2.One;

            if (position1moveDelta.X != 0 && deltaDelta.X != 0)
                scaleFactor.X =(position1moveDelta.X / deltaDelta.X);
            if (position1moveDelta.Y != 0 && deltaDelta.Y != 0)
                scaleFactor.Y =(position1moveDelta.Y / deltaDelta.Y);

            return scaleFactor;
        }


        #endregion
        #region Variables
        /// <summary>
        /// PinchMove adds to Position and multiplies Scale.
        /// </summary>
        public Vector2 Position;
        public Vector2 Scale;
        /// <summary>
        /// Long click interval in ms.
        /// </summary>
        public int LongClickInterval
        {
            get;
            set;
        }
        /// <summary>
        /// -1 means no long-click timer is running; otherwise it holds Environment.TickCount at the
        /// press.
        /// </summary>
        private int mLongClickStartTime = -1;
        #endregion
        /// <summary>
        /// Per touch id, true means the next move event is handled as a press; an id is added when
        /// it is first seen.
        /// </summary>
        private Dictionary<int, bool> m_mouse_first_down = new Dictionary<int, bool>();
        private bool LockPinchX;
        private bool LockPinchY;
        #region Not Public supported methods
        /// <summary>
        /// Holding V turns the wheel into a horizontal pinch at the cursor: two points 40 px apart
        /// spread by wheel × 0.015 per side in two steps. X does the same vertically. Example: a
        /// delta of 120 gives 1.8, so the gap grows 40 → 43.6 → 47.2, about 1.18 in total. The
        /// begin-pinch threshold still applies, so with 1 px a delta of 30 (0.45, then 0.9) changes
        /// nothing.
        /// </summary>
        public void OnMouseWheel(ref TouchLocation location)
        {
            if (KeyboardManager.IsKeyDown(Key.V))
            {
                double zoomSpeed = location.MouseWheel;
                zoomSpeed *= 0.015;

                var p1x = -20 + location.X;
                var p1y = 0 + location.Y;

                var p2x = 20 + location.X;
                var p2y = 0 + location.Y;


                PinchStart(p1x, p1y, p2x, p2y);

                p1x -= zoomSpeed;
                p2x += zoomSpeed;
                PinchMove(p1x, p1y, p2x, p2y);
                p1x -= zoomSpeed;
                p2x += zoomSpeed;
                PinchMove(p1x, p1y, p2x, p2y);
            }
            if (KeyboardManager.IsKeyDown(Key.X))
            {
                double zoomSpeed = location.MouseWheel;
                zoomSpeed *= 0.015;

                var p1x = 0 + location.X;
                var p1y = -20 + location.Y;

                var p2x = 0 + location.X;
                var p2y = 20 + location.Y;


                PinchStart(p1x, p1y, p2x, p2y);

                p1y -= zoomSpeed;
                p2y += zoomSpeed;
                PinchMove(p1x, p1y, p2x, p2y);
                p1y -= zoomSpeed;
                p2y += zoomSpeed;
                PinchMove(p1x, p1y, p2x, p2y);
            }
        }
        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseWheelAction PointWheel;
        public event EventHandlerMouseAction PointHover;
        public void OnMouseHover(ref TouchLocation mousestate, int id, int touchCount)
        {

        }
        /// <summary>
        /// Set once a move exceeds the begin-pinch threshold. It suppresses both the click and the
        /// long click until the next press.
        /// </summary>
        private bool mTouchWasMoved;
        #endregion
    }
}
