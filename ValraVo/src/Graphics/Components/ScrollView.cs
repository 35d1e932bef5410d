/*
 * A Panel that places a vertical scroll strip beside a content panel and shifts the content up
 * according to a draggable box in that strip. Dragging adds pointer deltas to a clamped offset
 * that becomes ScrollPositionY. Each Render then resizes the strip, its two 14-high caps and the
 * box from the parent size. It sizes the box by how far the content height exceeds the view and
 * converts the box position into a fraction that moves the content panel. update measures the
 * content from the content panel's children and runs after each AddContent or RemoveContent, which
 * Render's sizing relies on.
 */
using SharpDepend.Datatypes;
using static SharpDepend.Utils.Math;
using System.Collections.Generic;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    public class ScrollView : Panel
    {
        /// <summary>
        /// Strip holding the up cap, down cap and drag box; its height is reset to the parent's
        /// height on every Render.
        /// </summary>
        private Panel m_leftScroller;
        private Panel m_content;

        private Panel m_up;
        private Panel m_down;

        private Panel m_dragBox;
        public bool FixedRatio = false;

        /// <summary>
        /// Furthest right and bottom edge of any direct content child, recomputed by update; only
        /// the height is read in this class.
        /// </summary>
        private double CurrentContentWidth;
        private double CurrentContentHeight;
        /// <summary>
        /// Offset of the drag box below the up cap, in pixels; written by the drag handler and
        /// scaled down by Render when the box overruns the track.
        /// </summary>
        private double ScrollPositionY;

        public ScrollView(BasicGuiManager engineCore)
            : base(engineCore)
        {
            BackgroundColor = Color.Blue;
            m_leftScroller = new Panel(engineCore);
            m_leftScroller.Texture = EngineCore.FileManager.LoadTexture2("Scrolls/ScrollBackground");
            m_leftScroller.BackgroundColor = new Color(255, 60, 70, 80);
            m_leftScroller.Width = 10;
            m_leftScroller.Height = 10;
            m_leftScroller.RightToLeft = true;
            AddPart(m_leftScroller);

            m_content = new Panel(engineCore);
            m_content.Texture = Factory.TextureWhite;
            m_content.Width = 10;
            m_content.Height = 10;

            AddPart(m_content);

            m_up = new Panel(engineCore);
            m_up.Texture = EngineCore.FileManager.LoadTexture2("Scrolls/ScrollUp");
            m_up.BackgroundColor = Color.White;
            m_leftScroller.AddPart(m_up);

            m_down = new Panel(engineCore);
            m_down.BottomToTop = true;
            m_down.Texture = EngineCore.FileManager.LoadTexture2("Scrolls/ScrollDown");
            m_down.BackgroundColor = Color.White;
            m_leftScroller.AddPart(m_down);

            m_dragBox = new Panel(engineCore);
            m_dragBox.BackgroundColor = Color.Green;
            m_dragBox.Events.OnMousePressing += m_dragBox_OnMousePressed;
            m_dragBox.Events.OnMouseMoving += m_dragBox_OnMouseHolding;
            m_dragBox.Events.OnMouseUnpressing += m_dragBox_OnMouseUnpressed;
            m_leftScroller.AddPart(m_dragBox);
        }

        /// <summary>
        /// Drag state: whether the box is held, the last pointer y, and the accumulated offset,
        /// which persists between drags so a new drag continues from where the last one ended.
        /// </summary>
        private bool _dragbox_down;
        private double _dragbox_move;
        private double _position;

        void m_dragBox_OnMousePressed(object sender, double x, double y, int id)
        {
            _dragbox_down = true;
            // Taking the press y as the baseline makes the first move add only the distance moved
            // since the press.
            _dragbox_move = y;
        }

        void m_dragBox_OnMouseHolding(object sender, double x, double y, int id)
        {
            if (_dragbox_down)
            {
                // The offset is clamped to 0..(track height − box height); with a 200 parent, the
                // track is 200 − 14 − 14 = 172, and a 43-high box limits it to 0..129, so 125 plus
                // a 10 move becomes 129.
                _position += y - _dragbox_move;
                var containerheight = m_leftScroller.Height - m_up.Height - m_down.Height;

                if (_position > (containerheight - m_dragBox.Height)) //check if the slider goes outside its bounds
                    _position = containerheight - m_dragBox.Height;
                else if (_position < 0)
                    _position = 0;

                ScrollPositionY = _position;
                // Resetting the baseline after each move keeps the next delta relative to this
                // event rather than to the press.
                _dragbox_move = y;
            }
        }

        void m_dragBox_OnMouseUnpressed(object sender, double x, double y, int id)
        {
            _dragbox_down = false;
        }

        /// <summary>
        /// Fraction of the track travelled; recomputed only while dragging, so the content keeps
        /// its offset after release.
        /// </summary>
        private double m_positionProcent;
        private int m_movePosition;
        public override void Render(SharpDepend.IGraphicsDevice canvas, Parent parent)
        {
            m_leftScroller.Height = parent.Height;

            m_content.Width = parent.Width - m_leftScroller.Width;
            m_content.Height = parent.Height;
            Width = parent.Width;
            Height = parent.Height;

            m_up.Width = m_leftScroller.Width;
            m_up.Height = 14;

            m_down.Width = m_up.Width;
            m_down.Height = m_up.Height;

            m_dragBox.Width = m_up.Width;
            m_dragBox.Y = (int)(m_up.Height + ScrollPositionY);

            var containerheight = m_leftScroller.Height - m_up.Height - m_down.Height;
            var h = CurrentContentHeight / Height;
            // Box height is the track divided by content/view; content 600 in a 200 view gives h =
            // 3 and a box of 172 / 3 = 57, and content shorter than the view clamps h to 1 so the
            // box fills the track.
            m_dragBox.Height = (int)(containerheight / (h < 1 ? 1 : h));

            if (_dragbox_down)
            {
                // Because both caps are 14 high, box Y minus the cap height equals the drag
                // offset, so this is offset / free travel; it is 0 when the box fills the track.
                m_positionProcent = ((containerheight) - m_dragBox.Height) > 0 ? ((double)(m_dragBox.Y - m_down.Height) / ((containerheight) - m_dragBox.Height)) : 0;
            }

            // Fraction times the hidden content height gives the pixel shift: fraction 0.5 with
            // content 600 and view 200 moves 200, so content Y becomes −200 and its height grows
            // to 400 to keep its lower edge at the view's bottom.
            var positionMax = (CurrentContentHeight - m_content.Height);
            m_movePosition = (int)(m_positionProcent * positionMax);
            m_content.Y = -m_movePosition;
            m_content.Height = Height + m_movePosition;

            // When the box's bottom passes the track end, such as after the parent shrinks,
            // ScrollPositionY is multiplied by track / (box height + box Y) to pull it back.
            if ((m_dragBox.Height + (m_dragBox.Y - m_down.Height)) > containerheight)
            {
                var diff = (containerheight / (m_dragBox.Height + m_dragBox.Y));
                ScrollPositionY *= diff;
            }

            base.Render(canvas, parent);
        }

        public void update()
        {
            CurrentContentWidth = 0;
            CurrentContentHeight = 0;

            // Only direct children are measured; with no children both extents stay 0, which makes
            // the box fill the track.
            List<BaseObject> parts = m_content.GetComponents();
            for (int i = 0; i < parts.Count; i++)
            {
                if ((parts[i]).X + (parts[i]).Width > CurrentContentWidth)
                    CurrentContentWidth = (parts[i]).X + (parts[i]).Width;

                if ((parts[i]).Y + (parts[i]).Height > CurrentContentHeight)
                    CurrentContentHeight = (parts[i]).Y + (parts[i]).Height;
            }
        }

        /// <summary>
        /// Re-measures at once so the next Render sizes the box for the new content.
        /// </summary>
        public void AddContent(Panel panel)
        {
            m_content.AddComponent(panel);
            update();
        }

        public void RemoveContent(Panel panel)
        {
            m_content.RemoveComponent(panel);
            update();
        }

        /// <summary>
        /// Components added directly to the returned panel are not measured until update is called.
        /// </summary>
        public Panel GetContentPanel()
        {
            return m_content;
        }
    }
}
