/*
 * Shows a larger content panel, m_area, through this panel as a viewport scrolled by dragging,
 * with inertia after release. The scroll offset is kept in m_posX and m_posY, and Render places
 * m_area at the negated offset. Presses on m_area record the touch start, and single-touch moves
 * drag the offset and build up swipe speed. After release, Render decays that speed into further
 * scrolling. Adding or removing children and parts resizes m_area to cover them through
 * Events_OnScaleChanged.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;
using SharpDepend.Utils;
using SharpDepend;
using System;
using ValraVo.Graphics.GUI;
using MyMath = SharpDepend.Utils.Math;

namespace ValraVo.Graphics.Components
{
    public class ScrollPanel : Panel
    {
        /// <summary>
        /// Scroll offset of the content, applied in Render as m_area.X = -m_posX and m_area.Y =
        /// -m_posY.
        /// </summary>
        double m_posX;
        double m_posY;
        /// <summary>
        /// Inertial speed in pixels per frame. Drags and AddRelatedPosition set it, and Render
        /// decays it while no touch is down.
        /// </summary>
        double m_swipeX;
        double m_swipeY;

        Panel m_area;

        /// <summary>
        /// Last position seen for each touch id, set on press and updated during drags. Drag deltas
        /// are measured against the entry for id 0.
        /// </summary>
        Dictionary<int, Vector2> touches;
        Dictionary<int, Vector2> moves;

        bool m_mouseDown;

        double m_tempX;
        double m_tempY;
        bool m_mouseDown2;

        bool m_lockedWidth;
        bool m_lockedHeight;
        bool mScrollable;

        /* SCALE*/
        Vector2 mTouchStart;
        double m_lastDistanceX;
        double m_lastDistanceY;
        double m_lastPositionX;
        double m_lastPositionY;


        /// <summary>
        /// Turning scrolling off also zeroes the swipe speed, so any inertia in progress stops at
        /// once.
        /// </summary>
        public bool Scrollable
        {
            get
            {
                return this.mScrollable;
            }

            set
            {
                this.mScrollable = value;
                if (value == false)
                {
                    m_swipeX = 0;
                    m_swipeY = 0;
                }
            }
        }

        /// <summary>
        /// Reads the content panel's RealY rather than m_posY.
        /// </summary>
        public double ScrollPositionY
        {
            get { return m_area.RealY; }
        }

        public ScrollPanel(BasicGuiManager engineCore) : this(engineCore, false)
        {
        }

        public ScrollPanel(BasicGuiManager engineCore, bool part) : base(engineCore, part)
        {
            touches = new Dictionary<int, Vector2>();
            moves = new Dictionary<int, Vector2>();

            BackgroundColor = Color.Transparent;

            m_area = new Panel(engineCore, true);
            m_area.BackgroundColor = Color.Transparent;
            m_area.DimensionInProcent = false;

            base.AddPart(m_area);

            this.m_area.Touchable = true;
            this.m_area.Events.OnMousePressing2 += new EventOnMousePressedAction(ScrollPanel_OnMousePressing);
            this.Scrollable = true;
        }

        /// <summary>
        /// Each added child is watched for scale changes so the content area keeps fitting its
        /// children. The area is also resized at once.
        /// </summary>
        public override void AddComponent(BaseObject component)
        {
            m_area.AddComponent(component);

            component.Events.OnScaleChanged += Events_OnScaleChanged;
            Events_OnScaleChanged();
        }

        public override GlobalLockedList<BaseObject> GetComponents()
        {
            return m_area.GetComponents();
        }

        public override void RemoveComponent(BaseObject component)
        {
            component.Events.OnScaleChanged -= Events_OnScaleChanged;
            m_area.RemoveComponent(component);

            Events_OnScaleChanged();
        }

        public override void ClearComponents()
        {
            m_area.ClearComponents();

            Events_OnScaleChanged();
        }

        public override void AddPart(BaseObject part)
        {
            m_area.AddPart(part);

            part.Events.OnScaleChanged += Events_OnScaleChanged;
            Events_OnScaleChanged();
        }

        public override void RemovePart(BaseObject part)
        {
            part.Events.OnScaleChanged -= Events_OnScaleChanged;
            m_area.RemovePart(part);

            Events_OnScaleChanged();
        }

        /// <summary>
        /// Sets the area size to the farthest right and bottom edges of all parts and components,
        /// plus the current scroll offset. For example, children spanning x 20–320 and 400–500 with
        /// m_posX 30 give a width of 530. With no children the size becomes the offset alone, and
        /// Render then raises it to the viewport size.
        /// </summary>
        private void Events_OnScaleChanged()
        {
            double defAreaWidth = 0;
            double defAreaHeight = 0;

            foreach (var p in m_area.GetParts())
            {
                defAreaWidth = System.Math.Max(defAreaWidth, p.RealX + p.RealWidth);
                defAreaHeight = System.Math.Max(defAreaHeight, p.RealY + p.RealHeight);
            }

            foreach (var c in m_area.GetComponents())
            {
                defAreaWidth = System.Math.Max(defAreaWidth, c.RealX + c.RealWidth);
                defAreaHeight = System.Math.Max(defAreaHeight, c.RealY + c.RealHeight);
            }

            this.setAreaWidth(defAreaWidth + m_posX);
            this.setAreaHeight(defAreaHeight + m_posY);
        }

        public override GlobalLockedList<BaseObject> GetParts()
        {
            return m_area.GetParts();
        }

        public override void ClearParts()
        {
            m_area.ClearParts();
        }

        public void SetTexture(string value)
        {
            m_area.SetTexture(value);
        }

        public string GetTexture()
        {
            return m_area.GetTexture();
        }

        public void setBackgroundColor(Color color)
        {
            m_area.BackgroundColor = color;
        }

        public Color getBackgroundColor()
        {
            return m_area.BackgroundColor;
        }

        public void setAreaWidth(double value)
        {
            m_area.Width = value;
        }

        public double getAreaWidth()
        {
            return m_area.Width;
        }

        public void setAreaHeight(double value)
        {
            m_area.Height = value;
        }

        public double getAreaHeight()
        {
            return m_area.Height;
        }

        /// <summary>
        /// Clamps the offset to between 0 and the full area size on each axis. The tighter limit of
        /// area size minus viewport applies only in CheckPositionInArea.
        /// </summary>
        public void setAreaPosition(Vector2 value)
        {
            m_posX = value.X;
            m_posY = value.Y;
            if (m_posX > m_area.Width)
            {
                m_posX = m_area.Width;
            }
            else if (m_posX < 0)
            {
                m_posX = 0;
            }
            if (m_posY > m_area.Height)
            {
                m_posY = m_area.Height;
            }
            else if (m_posY < 0)
            {
                m_posY = 0;
            }
        }

        public Vector2 getAreaPosition()
        {
            return new Vector2(m_posX, m_posY);
        }

        /// <summary>
        /// The two locks exclude each other: locking height clears the width lock, and
        /// setLockedWidth does the reverse.
        /// </summary>
        public void setLockedHeight(bool value)
        {
            m_lockedHeight = value;
            if (m_lockedHeight)
            {
                m_lockedWidth = false;
            }
        }

        public object getLockedHeight()
        {
            return m_lockedHeight;
        }

        public void setLockedWidth(bool value)
        {
            m_lockedWidth = value;
            if (m_lockedWidth)
            {
                m_lockedHeight = false;
            }
        }

        public object getLockedWidth()
        {
            return m_lockedWidth;
        }

        /// <summary>
        /// Adds the step to the offset, clamped to between 0 and the area size. It also sets the
        /// swipe speed to 100 times the step, so a step of 0.5 makes Render glide on by 45, 40.5
        /// and so on once no touch is down.
        /// </summary>
        public void AddRelatedPosition(double x, double y)
        {
            m_swipeX = x * 100;
            m_swipeY = y * 100;
            m_posX += x;
            m_posY += y;
            if (m_posX > m_area.Width)
            {
                m_posX = m_area.Width;
            }
            else if (m_posX < 0)
            {
                m_posX = 0;
            }
            if (m_posY > m_area.Height)
            {
                m_posY = m_area.Height;
            }
            else if (m_posY < 0)
            {
                m_posY = 0;
            }
        }

        /// <summary>
        /// The area is never smaller than the viewport, and a lock forces that axis to equal it.
        /// When the sizes match, the area is pinned at 0 on that axis.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            if (m_lockedWidth || m_area.Width < width)
            {
                m_area.Width = width;
            }
            if (m_lockedHeight || m_area.Height < height)
            {
                m_area.Height = height;
            }
            // A value differs from itself only when it is NaN, so this resets an offset that
            // became NaN.
            if (m_posX != m_posX)
            {
                m_posX = 0;
            }
            if (m_posY != m_posY)
            {
                m_posY = 0;
            }
            // Inertia runs only while no touch is down. The speed shrinks by 10% per frame until
            // both axes are within 0.01. A start of 10 adds 9, 8.1, … for about 90 pixels in
            // total, clamped by CheckPositionInArea.
            if (!this.m_mouseDown)
            {
                if (this.m_swipeX > 0.01F || this.m_swipeX < -0.01F || this.m_swipeY > 0.01F || this.m_swipeY < -0.01F)
                {
                    this.m_swipeX *= (float)0.9;
                    this.m_swipeY *= (float)0.9;
                    this.m_posX += this.m_swipeX;
                    this.m_posY += this.m_swipeY;
                    CheckPositionInArea();
                }
            }
            if (width - this.m_area.Width != 0)
            {
                this.m_area.X = -m_posX;
            }
            else
            {
                this.m_area.X = 0;
            }
            if (height - this.m_area.Height != 0)
            {
                this.m_area.Y = -m_posY;
            }
            else
            {
                this.m_area.Y = 0;
            }
            base.Render(canvas, parent);
        }

        /// <summary>
        /// Handles the content panel's OnMousePressing2 event. A press on id 0 sets the drag
        /// reference and the start point for the 10-pixel check that cancels touches on children.
        /// </summary>
        private bool ScrollPanel_OnMousePressing(object sender, double x, double y, int id)
        {
            if (this.Scrollable)
            {
                var pos = new Vector2(x, y);
                if (touches.ContainsKey(id) == false)
                    touches.Add(id, Vector2.Zero);

                touches[id] = pos;
                if (id == 0)
                {
                    this.m_firstTouchFirst = true;
                    this.m_touch_1_x = x;
                    this.m_touch_1_y = y;
                    this.mTouchStart = new Vector2(x, y);
                }
                this.m_mouseDown = true;
            }

            return false;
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

        /// <summary>
        /// Drags only with exactly one touch down, measuring against the stored id 0 position. The
        /// swipe is first reduced by 0.02 and floored at 0, which also clears any negative speed,
        /// before this move adds to it.
        /// </summary>
        public override void OnMouseMove(double x, double y, int id)
        {
            if (this.Scrollable)
            {
                if (this.m_mouseDown && this.EngineCore.TouchCount == 1)
                {
                    this.m_swipeX -= 0.02;
                    if (this.m_swipeX < 0)
                    {
                        this.m_swipeX = 0;
                    }
                    this.m_swipeY -= 0.02;
                    if (this.m_swipeY < 0)
                    {
                        this.m_swipeY = 0;
                    }
                    var pos = new Vector2(x, y);
                    if (moves.ContainsKey(id) == false)
                        moves.Add(id, Vector2.Zero);

                    moves[id] = pos;

                    if (touches.ContainsKey(0))
                    {
                        this.m_touch_1_x = x;
                        this.m_touch_1_y = y;


                        // Moving left by 20 pixels, from 200 to 180, raises m_posX by 20 and the
                        // swipe by 2. An axis where the area matches the viewport keeps an offset
                        // of 0.
                        if (this.ActualWidth - this.m_area.Width != 0)
                        {
                            this.m_posX += -(x - this.touches[0].X);
                        }
                        else
                        {
                            this.m_posX = 0;
                        }
                        if (this.ActualHeight - this.m_area.Height != 0)
                        {
                            this.m_posY += -(y - this.touches[0].Y);
                        }
                        else
                        {
                            this.m_posY = 0;
                        }
                        this.m_swipeX -= (x - this.touches[0].X) * 0.1;
                        this.m_swipeY -= (y - this.touches[0].Y) * 0.1;

                        var touchesPos = new Vector2(x, y);
                        touches[id] = touchesPos;

                        // Once the finger is more than 10 pixels from where the press started,
                        // touches already under way on child objects are cancelled.
                        if (MyMath.Distance(touchesPos, this.mTouchStart) > 10)
                        {
                            CanceledOngoingTouchingForChildren = true;
                        }


                        this.CheckPositionInArea();
                    }
                }

                base.OnMouseMove(x, y, id);
            }
        }

        /// <summary>
        /// Keeps the offset between 0 and the area size minus this panel's RealWidth or RealHeight,
        /// so the content cannot scroll past either end.
        /// </summary>
        private void CheckPositionInArea()
        {
            if (m_posX > m_area.Width - RealWidth)
            {
                m_posX = m_area.Width - RealWidth;
            }
            else if (m_posX < 0)
            {
                m_posX = 0;
            }
            if (m_posY > m_area.Height - RealHeight)
            {
                m_posY = m_area.Height - RealHeight;
            }
            else if (m_posY < 0)
            {
                m_posY = 0;
            }
        }

        /// <summary>
        /// Releasing id 0 clears m_mouseDown, which lets Render resume the inertial scrolling.
        /// </summary>
        public override void OnMouseUp(double x, double y, int id)
        {
            if (this.Scrollable)
            {
                if (id == 0)
                {
                    this.m_mouseDown = false;
                }
                else if (id == 1)
                {
                    this.m_mouseDown2 = false;
                }
                base.OnMouseUp(x, y, id);
            }
        }

        /// <summary>
        /// Stores the midpoint and separation of the two points after MyMath.Flip. For example,
        /// (0,0) and (40,20) give a midpoint of (20,10) and a separation of (40,20).
        /// </summary>
        void PinchStart(double x1, double y1, double x2, double y2)
        {
            MyMath.Flip(ref x1, ref y1, ref x2, ref y2);

            double px = x1 + (x2 - x1) * 0.5;
            double py = y1 + (y2 - y1) * 0.5;
            double dx = x2 - x1;
            double dy = y2 - y1;
            this.m_lastDistanceX = dx;
            this.m_lastDistanceY = dy;
            this.m_lastPositionX = px;
            this.m_lastPositionY = py;
        }

        #region DefinedProperties

        /// <summary>
        /// Registers the area size, position, locks, texture and background colour as editable
        /// properties, each paired with the static accessors below.
        /// </summary>
        static ScrollPanel()
        {
            DefinedProperties.AddProperty(typeof(ScrollPanel), "Area Width", ScrollPanel_Set_AreaWidth, ScrollPanel_Get_AreaWidth, EntityProperties.EntityFloat.ToString, EntityProperties.EntityFloat.Parse);
            DefinedProperties.AddProperty(typeof(ScrollPanel), "Area Height", ScrollPanel_Set_AreaHeight, ScrollPanel_Get_AreaHeight, EntityProperties.EntityFloat.ToString, EntityProperties.EntityFloat.Parse);
            DefinedProperties.AddProperty(typeof(ScrollPanel), "Area Position", ScrollPanel_Set_AreaPosition, ScrollPanel_Get_AreaPosition, EntityProperties.EntityVector2.ToString, EntityProperties.EntityVector2.Parse);
            DefinedProperties.AddProperty(typeof(ScrollPanel), "Lock to Height", ScrollPanel_Set_LockHeight, ScrollPanel_Get_LockHeight, EntityProperties.EntityBoolean.ToString, EntityProperties.EntityBoolean.Parse);
            DefinedProperties.AddProperty(typeof(ScrollPanel), "Lock to Width", ScrollPanel_Set_LockWidth, ScrollPanel_Get_LockWidth, EntityProperties.EntityBoolean.ToString, EntityProperties.EntityBoolean.Parse);
            DefinedProperties.AddProperty(typeof(ScrollPanel), PropertyTexture, ScrollPanel_Set_Texture, ScrollPanel_Get_Texture, EntityProperties.EntityFile.ToString, EntityProperties.EntityFile.Parse);
            DefinedProperties.AddProperty(PropertyBgColor, new EntityProperties.EntityColor<ScrollPanel>(ScrollPanel_Set_BgColor, ScrollPanel_Get_BgColor));
        }

        private static void ScrollPanel_Set_Texture(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).SetTexture((string)value);
        }

        private static object ScrollPanel_Get_Texture(BaseObject obj)
        {
            return ((ScrollPanel)obj).GetTexture();
        }

        private static void ScrollPanel_Set_BgColor(BaseObject obj, Color value)
        {
            ((ScrollPanel)obj).setBackgroundColor(value);
        }

        private static Color ScrollPanel_Get_BgColor(BaseObject obj)
        {
            return ((ScrollPanel)obj).getBackgroundColor();
        }
        /// <summary>
        /// The boxed value is unboxed as float. A value boxed as any other type, double included,
        /// throws InvalidCastException.
        /// </summary>
        private static void ScrollPanel_Set_AreaWidth(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).setAreaWidth((float)value);
        }

        private static object ScrollPanel_Get_AreaWidth(BaseObject obj)
        {
            return ((ScrollPanel)obj).getAreaWidth();
        }

        private static void ScrollPanel_Set_AreaHeight(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).setAreaHeight((float)value);
        }

        private static object ScrollPanel_Get_AreaHeight(BaseObject obj)
        {
            return ((ScrollPanel)obj).getAreaHeight();
        }

        private static void ScrollPanel_Set_AreaPosition(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).setAreaPosition((Vector2)value);
        }

        private static object ScrollPanel_Get_AreaPosition(BaseObject obj)
        {
            return ((ScrollPanel)obj).getAreaPosition();
        }

        private static void ScrollPanel_Set_LockHeight(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).setLockedHeight((bool)value);
        }

        private static object ScrollPanel_Get_LockHeight(BaseObject obj)
        {
            return ((ScrollPanel)obj).getLockedHeight();
        }

        private static void ScrollPanel_Set_LockWidth(BaseObject obj, object value)
        {
            ((ScrollPanel)obj).setLockedWidth((bool)value);
        }

        private static object ScrollPanel_Get_LockWidth(BaseObject obj)
        {
            return ((ScrollPanel)obj).getLockedWidth();
        }

        #endregion
    }
}
