/*
 * Turns touch input into pan and pinch-zoom of a child Area panel that holds all content added to
 * this panel. OnMouseDown and the first OnMouseMove for each touch id call OnMouseDown_special,
 * which starts a gesture through PinchStart. Later moves feed PinchMove, which turns the change in
 * one or two points into a per-axis scale factor and a translation. PinchMove applies these to
 * m_spritePos and m_spriteScale, and Render copies those two vectors into the Area's bounds. Child
 * and part management calls are forwarded to Area, so content moves and scales with it.
 */
using System;
using SharpDepend;
using SharpDepend.Datatypes;
using SharpDepend.Utils;
using ValraVo.Graphics.GUI;
using MyMath = SharpDepend.Utils.Math;

namespace ValraVo.Graphics.Components
{
    public class PinchPanel : Panel
    {
        /// <summary>
        /// True while a touch is down. OnMouseUp keeps it true only while some id is still
        /// present in m_mouse_first_down.
        /// </summary>
        bool mMouseDown;

        public Panel Area
        {
            get; private set;
        }

        /// <summary>
        /// The getter reads the Area's current X, but the setter writes the stored sprite position.
        /// A value set here appears in Area only after the next Render copies it over.
        /// </summary>
        public double AreaX
        {
            get
            {
                return Area.X;
            }

            set
            {
                m_spritePos.X = value;
            }
        }

        public double AreaY
        {
            get
            {
                return Area.Y;
            }

            set
            {
                m_spritePos.Y = value;
            }
        }

        /// <summary>
        /// Width maps to the X part of the sprite scale, which Render copies into Area.Width. The
        /// same pattern holds for AreaHeight and the Y part.
        /// </summary>
        public double AreaWidth
        {
            get
            {
                return Area.Width;
            }

            set
            {
                m_spriteScale.X = value;
            }
        }

        public double AreaHeight
        {
            get
            {
                return Area.Height;
            }

            set
            {
                m_spriteScale.Y = value;
            }
        }

        public bool LockWidth
        {
            get; set;
        }

        public bool LockHeight
        {
            get; set;
        }

        public bool Movable
        {
            get; set;
        }

        public PinchPanel(BasicGuiManager engineCore) : this(engineCore, false)
        {
        }

        /// <summary>
        /// Area is added with base.AddPart because the AddPart override forwards to Area and would
        /// add Area to itself. The 100×100 bounds set here are replaced by m_spritePos and
        /// m_spriteScale on every Render.
        /// </summary>
        public PinchPanel(BasicGuiManager engineCore, bool isPart) : base(engineCore, isPart)
        {
            this.BackgroundColor = Color.Transparent;

            this.Area = new Panel(engineCore, true);
            this.Area.BackgroundColor = Color.Red;

            this.Area.DimensionInProcent = false;

            this.Area.Width = 100.0d;
            this.Area.Height = 100.0d;

            this.Area.X = 0;
            this.Area.Y = 0;

            base.AddPart(this.Area);

            this.Touchable = true;

            Movable = true;
            MovableX = true;
            MovableY = true;
        }

        public override bool OnMouseDown(double x, double y, int id)
        {

            mMouseDown = true;


            return OnMouseDown_special(x, y, id);
        }

        /// <summary>
        /// Maps a touch id to whether its next move should be handled as a press. Entries are added
        /// on the first move seen for an id and removed on release.
        /// </summary>
        System.Collections.Generic.Dictionary<int, bool> m_mouse_first_down = new System.Collections.Generic.Dictionary<int, bool>();

        /// <summary>
        /// Returns true only when Movable and the id is 0, or the id is 1 after an id 0 start. Any
        /// other id, or a second id 1 press, is ignored and returns false.
        /// </summary>
        public bool OnMouseDown_special(double x, double y, int id)
        {
            if (Movable)
            {
                x += MouseOffsetX;
                y += MouseOffsetY;

                // A first touch starts a one-point gesture, so both pinch points are the same
                // position.
                if (id == 0)
                {
                    m_firstTouchFirst = true;
                    m_touch_1_x = x;
                    m_touch_1_y = y;
                    PinchStart(x, y, x, y);

                    return true;
                }
                else if (id == 1 && m_firstTouchFirst == true)
                {
                    this.m_touch_2_x = x;
                    this.m_touch_2_y = y;
                    this.m_touch_1_x_move = this.m_touch_1_x_move_last;
                    this.m_touch_1_y_move = this.m_touch_1_y_move_last;
                    PinchStart(this.m_touch_1_x_move, this.m_touch_1_y_move, m_touch_2_x, m_touch_2_y);
                    this.m_firstTouchFirst = false;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves are ignored while no touch is down. When Movable, base.OnMouseMove receives the
        /// offset-adjusted coordinates.
        /// </summary>
        public override void OnMouseMove(double x, double y, int id)
        {
            if (mMouseDown)
            {
                if(m_mouse_first_down.ContainsKey(id) == false)
                {
                    m_mouse_first_down.Add(id, true);
                }
                    

                // The first move for an id acts as its press, and that move is then used up
                // without moving the area.
                if (m_mouse_first_down[id])
                {
                    OnMouseDown_special(x, y, id);
                    m_mouse_first_down[id] = false;

                    return;
                }

                if (Movable)
                {


                    x += MouseOffsetX;
                    y += MouseOffsetY;

                    // With one touch both points are equal, so GetScaleFactor2 sees zero
                    // separation and keeps a scale of 1. The translation then reduces to the
                    // point's movement since the last call, giving a plain pan.
                    if (this.EngineCore.TouchCount == 1)
                    {
                        // When a pinch has just ended and one finger remains, the gesture restarts
                        // at that finger. Without this, the next move would be measured against
                        // the stale second-finger position and the area would jump.
                        if (m_isUsingPinch)
                        {
                            m_isUsingPinch = false;
                            PinchStart(x, y, x, y);
                        }
                        else
                            PinchMove(x, y, x, y);
                    }
                    else if (this.EngineCore.TouchCount >= 2)
                    {
                        // In a two-finger gesture, moves of id 0 only update its stored position.
                        // Each move of id 1 then applies the pinch with both current points.
                        if (id == 0)
                        {
                            m_touch_1_x_move = x;
                            m_touch_1_y_move = y;
                        }
                        if (id == 1)
                        {
                            m_isUsingPinch = true;
                            m_touch_2_x_move = x;
                            m_touch_2_y_move = y;
                            PinchMove(m_touch_1_x_move, m_touch_1_y_move, m_touch_2_x_move, m_touch_2_y_move);
                        }
                    }

                }

                base.OnMouseMove(x, y, id);
            }
        }

        public void Calibrate()
        {
        }

        /// <summary>
        /// Simulates two pinches around (x, y): a horizontal one with points 40 apart, then a
        /// vertical one. Each pinch spreads its points by zoom on both sides in two steps. For zoom
        /// 10, the separation goes 40 → 60 → 80, giving factors of 1.5 and 1.333, a total of 2 on
        /// that axis. A positive begin-pinch sensitivity can skip a step whose point moved no
        /// further than the threshold.
        /// </summary>
        public void AddZoom(double zoom, double x, double y)
        {
            double x1 = -20 + x, y1 = 0 + y, x2 = 20 + x, y2 = 0 + y;

            PinchStart(x1, y1, x2, y2);
            x1 -= zoom;
            x2 += zoom;
            PinchMove(x1, y1, x2, y2);

            x1 -= zoom;
            x2 += zoom;
            PinchMove(x1, y1, x2, y2);

            x1 = 0 + x;
            y1 = -20 + y;
            x2 = 0 + x;
            y2 = 20 + y;

            PinchStart(x1, y1, x2, y2);
            y1 -= zoom;
            y2 += zoom;
            PinchMove(x1, y1, x2, y2);

            y1 -= zoom;
            y2 += zoom;
            PinchMove(x1, y1, x2, y2);
        }

        /// <summary>
        /// Sets how far, in pixels on each axis, the first pinch point must move from where
        /// PinchStart put it before PinchMove changes the area.
        /// </summary>
        public void SetBeginPinchSensitive(int pixels)
        {
            this.m_beginPinchSens = pixels;
        }

        /// <summary>
        /// Releasing one id does not end the gesture while another id is still tracked.
        /// </summary>
        public override void OnMouseUp(double x, double y, int id)
        {
            // The offsets are added before calling base, so base sees the same shifted coordinates
            // as the move handling.
            x += MouseOffsetX;
            y += MouseOffsetY;

            // Removing the id makes a later touch with the same id count as a fresh press on its
            // first move.
            m_mouse_first_down.Remove(id);
            this.mMouseDown = m_mouse_first_down.Count > 0;
            foreach(var m in m_mouse_first_down)
            {
                if (m.Value == true)
                {
                    mMouseDown = true;
                    break;
                }
            }

            base.OnMouseUp(x, y, id);
        }

        public int MouseOffsetX
        {
            get;
            set;
        }

        public int MouseOffsetY
        {
            get;
            set;
        }

        public bool MovableX
        {
            get; set;
        }

        public bool MovableY
        {
            get; set;
        }

        bool m_firstTouchFirst;
        double m_touch_1_x;
        double m_touch_1_y;
        double m_touch_2_x;
        double m_touch_2_y;

        private double m_touch_1_x_move;
        private double m_touch_1_y_move;
        private double m_touch_2_x_move;
        private double m_touch_2_y_move;

        private double m_touch_1_x_move_last;
        private double m_touch_1_y_move_last;
        private double m_touch_2_x_move_last;
        private double m_touch_2_y_move_last;

        bool m_firstRender;

        Vector2 m_spritePos;
        Vector2 m_spriteScale;

        bool m_isUsingPinch;

        /// <summary>
        /// Position of the first point as stored by PinchStart, used by the begin-pinch sensitivity
        /// check in PinchMove.
        /// </summary>
        double p_x;
        double p_y;


        /// <summary>
        /// Both gesture functions pass their points through MyMath.Flip first, so stored and
        /// incoming positions are handled the same way. Only the last positions and the sensitivity
        /// anchor change here; scale and position stay as they are.
        /// </summary>
        void PinchStart(double x1, double y1, double x2, double y2)
        {
            MyMath.Flip(ref x1, ref y1, ref x2, ref y2);

            m_touch_1_x_move_last = x1;
            m_touch_1_y_move_last = y1;
            m_touch_2_x_move_last = x2;
            m_touch_2_y_move_last = y2;

            this.p_x = x1;
            this.p_y = y1;
        }

        /// <summary>
        /// Deltas are taken against the positions stored by the previous PinchStart or PinchMove.
        /// Those positions are updated even when sensitivity or the Movable axes block the change.
        /// A movement held back by the threshold is therefore dropped, not saved up for later.
        /// </summary>
        void PinchMove(double x1, double y1, double x2, double y2)
        {
            MyMath.Flip(ref x1, ref y1, ref x2, ref y2);

            double fingerDistanceX = m_touch_2_x_move_last - m_touch_1_x_move_last;
            double fingerDistanceY = m_touch_2_y_move_last - m_touch_1_y_move_last;

            // Calculate the scale factor
            Vector2 passedScaleFactor = PinchPanel.PinchZoom.GetScaleFactor2(new Vector2(x1, y1),
                new Vector2(x2, y2),
                new Vector2(x1 - m_touch_1_x_move_last, y1 - m_touch_1_y_move_last),
                new Vector2(x2 - m_touch_2_x_move_last, y2 - m_touch_2_y_move_last));

            // Calculate the translation delta
            Vector2 translationDelta = PinchPanel.PinchZoom.GetTranslationDelta(new Vector2(x1, y1),
                new Vector2(x2, y2),
                new Vector2(x1 - m_touch_1_x_move_last, y1 - m_touch_1_y_move_last),
                new Vector2(x2 - m_touch_2_x_move_last, y2 - m_touch_2_y_move_last),
                m_spritePos,
                passedScaleFactor);



            bool sensOK = true;
            // The change is skipped while the first point stays within the threshold on both axes.
            // For example, with a threshold of 5, a move of (3, -4) from the start point is
            // skipped.
            if(m_beginPinchSens > 0)
            {
                double diffX = x1 - p_x;
                double diffY = y1 - p_y;
                if(System.Math.Abs(diffX) <= m_beginPinchSens && System.Math.Abs(diffY) <= m_beginPinchSens)
                {
                    sensOK = false;
                }
            }

            if (sensOK)
            {
                // A disabled axis keeps its scale and position, and the other axis still takes its
                // own factor and delta.
                if (MovableX && MovableY)
                {
                    m_spriteScale *= passedScaleFactor;
                    m_spritePos += translationDelta;
                }
                else
                {
                    if (MovableX)
                    {
                        m_spriteScale.X *= passedScaleFactor.X;
                        m_spritePos.X += translationDelta.X;
                    }
                    if (MovableY)
                    {
                        m_spriteScale.Y *= passedScaleFactor.Y;
                        m_spritePos.Y += translationDelta.Y;
                    }
                }

                // The area's left edge may not be right of the panel's left edge, and its right
                // edge must reach ActualWidth. For example, with position -50, width 300 and
                // ActualWidth 400, the right edge is 250, so the width becomes 450 and the right
                // edge 400. LockHeight applies the same rule on Y.
                if (LockWidth)
                {
                    if (m_spritePos.X > 0)
                        m_spritePos.X = 0;

                    if (m_spritePos.X + m_spriteScale.X < this.ActualWidth)
                    {
                        m_spriteScale.X = -m_spritePos.X + this.ActualWidth;
                    }
                }

                if (LockHeight)
                {
                    if (m_spritePos.Y > 0)
                        m_spritePos.Y = 0;

                    if (m_spritePos.Y + m_spriteScale.Y < this.ActualHeight)
                    {
                        m_spriteScale.Y = -m_spritePos.Y + this.ActualHeight;
                    }
                }
            }

            m_touch_1_x_move_last = x1;
            m_touch_1_y_move_last = y1;
            m_touch_2_x_move_last = x2;
            m_touch_2_y_move_last = y2;
        }

        #region Math_Functions

        public static class PinchZoom
        {
            /// <summary>
            /// Returns the distance between the current points divided by the distance between
            /// their previous positions. It returns 1 when either distance is 0.
            /// </summary>
            public static double GetScaleFactor(
                Vector2 position1,
                Vector2 position2,
                Vector2 delta1,
                Vector2 delta2)
            {
                var pos1Last = position1 - delta1;
                var pos2Last = position2 - delta2;
                double distanceOld = MyMath.Distance(position1, position2);
                double distanceNew = MyMath.Distance(pos1Last, pos2Last);

                if (distanceNew == 0 || distanceOld == 0)
                    return 1.0;

                return distanceOld / distanceNew;
            }

            /// <summary>
            /// Works out the ratio of current to previous separation on each axis separately. An
            /// axis where either separation is 0 keeps a factor of 1. For example, points at x 0
            /// and 40 moving to -20 and 60 give a separation of -80 against -40, so the X factor is
            /// 2.
            /// </summary>
            public static Vector2 GetScaleFactor2(
                Vector2 position1,
                Vector2 position2,
                Vector2 delta1,
                Vector2 delta2)
            {
                var pos1Last = position1 - delta1;
                var pos2Last = position2 - delta2;
                Vector2 distance = position1 - position2;
                Vector2 distanceOld = pos1Last - pos2Last;
                var c = Vector2.One;

                if (distance.X != 0 && distanceOld.X != 0)
                    c.X = distance.X / distanceOld.X;

                if (distance.Y != 0 && distanceOld.Y != 0)
                    c.Y = distance.Y / distanceOld.Y;

                return c;
            }

            public static Vector2 GetTranslationDelta(
                Vector2 position1,
                Vector2 position2,
                Vector2 delta1,
                Vector2 delta2,
                Vector2 objectPos,
                float scaleFactor)
            {
                var pos1Last = position1 - delta1;
                var pos2Last = position2 - delta2;
                var pos1Calculated = position1 + (objectPos - pos1Last) * scaleFactor;
                var pos2Calculated = position2 + (objectPos - pos2Last) * scaleFactor;

                return (pos1Calculated + pos2Calculated) * 0.5 - objectPos;
            }

            /// <summary>
            /// Scales each finger's previous offset to the object position by scaleFactor, adds it
            /// to that finger's current position, and averages the two results. It returns how far
            /// objectPos must move to reach that average. For example, with object X 0, finger 1 at
            /// 10 and still, finger 2 moving from 30 to 50, and a factor of 2: 10 + (0-10)*2 = -10
            /// and 50 + (0-30)*2 = -10, so the delta is -10. The content under finger 1 then stays
            /// at 10.
            /// </summary>
            public static Vector2 GetTranslationDelta(
                Vector2 position1,
                Vector2 position2,
                Vector2 delta1,
                Vector2 delta2,
                Vector2 objectPos,
                Vector2 scaleFactor)
            {
                var pos1Last = position1 - delta1;
                var pos2Last = position2 - delta2;
                var pos1Calculated = position1 + (objectPos - pos1Last) * scaleFactor;
                var pos2Calculated = position2 + (objectPos - pos2Last) * scaleFactor;

                return ((pos1Calculated + pos2Calculated) * 0.5) - objectPos;
            }
        }

        #endregion

        /// <summary>
        /// m_firstRender makes Calibrate run only on the first Render.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {

            if (m_firstRender == false)
            {
                Calibrate();
                m_firstRender = true;
            }

            var pos = new Vector2(this.ActualWidth, this.ActualHeight) * 0.5;

            // Area's bounds are rewritten from the sprite vectors on every frame, so writing
            // Area.X or Area.Width directly does not last past the next render.
            Area.X = m_spritePos.X;
            Area.Y = m_spritePos.Y;
            Area.Width = m_spriteScale.X;
            Area.Height = m_spriteScale.Y;

            base.Render(canvas, parent);
        }

        private float m_beginPinchSens;

        #region Build_In_Functions

        /// <summary>
        /// All content is kept inside Area, so it pans and scales with the pinch transform.
        /// </summary>
        public override void AddComponent(BaseObject component)
        {
            Area.AddComponent(component);
        }

        public override GlobalLockedList<BaseObject> GetComponents()
        {
            return Area.GetComponents();
        }

        public override void RemoveComponent(BaseObject component)
        {
            Area.RemoveComponent(component);
        }

        public override void ClearComponents()
        {
            Area.ClearComponents();
        }

        public override void MoveComponentToFront(BaseObject component)
        {
            Area.MoveComponentToFront(component);
        }

        public override void AddPart(BaseObject part)
        {
            Area.AddPart(part);
        }

        public override GlobalLockedList<BaseObject> GetParts()
        {
            return Area.GetParts();
        }

        public override void RemovePart(BaseObject part)
        {
            Area.RemovePart(part);
        }

        public override void ClearParts()
        {
            Area.ClearParts();
        }

        #endregion

        #region Entity_Functions

        public void SetAreaTexture(string texture)
        {
            Area.SetTexture(texture);
        }

        public string GetAreaTexture()
        {
            return Area.GetTexture();
        }


        public void SetAreaBackgroundColor(Color bgColor)
        {
            Area.SetBackgroundColor(bgColor);
        }

        public Color GetAreaBackgroundColor()
        {
            return Area.GetBackgroundColor();
        }

        #endregion

        #region DefinedProperties

        /// <summary>
        /// Registers the area texture and background colour as editable properties of the type.
        /// Their accessor pairs cast the object to PinchPanel and forward to the Area methods.
        /// </summary>
        static PinchPanel()
        {
            DefinedProperties.AddProperty(typeof(PinchPanel), "Area Texture", PinchPanel_Set_AreaTexture, inchPanel_Get_AreaTexture, EntityProperties.EntityFile.ToString, EntityProperties.EntityFile.Parse);
            DefinedProperties.AddProperty("Area Bg color", new EntityProperties.EntityColor<PinchPanel>(PinchPanel_Set_AreaBgColor, PinchPanel_Get_AreaBgColor));
        }

        private static void PinchPanel_Set_AreaTexture(BaseObject obj, object value)
        {
            var v = (string)value;
            ((PinchPanel)obj).SetAreaTexture(v);
        }

        private static object inchPanel_Get_AreaTexture(BaseObject obj)
        {
            return ((PinchPanel)obj).GetAreaTexture();
        }

        private static void PinchPanel_Set_AreaBgColor(BaseObject obj, Color value)
        {
            Color v = value;
            ((PinchPanel)obj).SetAreaBackgroundColor(v);
        }

        private static Color PinchPanel_Get_AreaBgColor(BaseObject obj)
        {
            return ((PinchPanel)obj).GetAreaBackgroundColor();
        }

        #endregion
    }
}
