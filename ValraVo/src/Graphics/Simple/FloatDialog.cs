using System;
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Simple
{
    /// <summary>
    /// A small box floating over an editor's drawing, drawn by the editor with Render. A press
    /// anywhere shows it; it stays while pressed or held and fades out within a second after.
    /// A press inside it and a drag move it.
    /// </summary>
    public abstract class FloatDialog
    {
        const double FADE_MILLISECONDS = 1000;

        BasicGuiManager mGui;
        bool mPressed;
        bool mDragging;
        double mDragX;
        double mDragY;
        int mReleasedAt;

        protected FloatDialog(BasicGuiManager gui)
        {
            mGui = gui;
            X = 10;
            Y = 10;
            Width = 100;
            Height = 100;
            BackgroundColor = Color.Black;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Keeps the dialog shown, as a press does.
        /// </summary>
        public bool Hold { get; set; }

        /// <summary>
        /// How much the dialog shows: 1 while pressed or held, then down to 0 as it fades.
        /// </summary>
        public double HoldValue { get; private set; }

        public bool IsInside(double x, double y)
        {
            return x >= X && x <= X + Width && y >= Y && y <= Y + Height;
        }

        /// <summary>
        /// Shows the dialog; returns true when the press is inside it, which starts a drag.
        /// </summary>
        public virtual bool MouseDown(double x, double y)
        {
            mPressed = true;
            HoldValue = 1;
            mDragging = IsInside(x, y);
            mDragX = x - X;
            mDragY = y - Y;
            return mDragging;
        }

        public virtual void MouseMove(double x, double y)
        {
            if (mDragging)
            {
                X = x - mDragX;
                Y = y - mDragY;
            }
        }

        public virtual void MouseUp(double x, double y)
        {
            if (mPressed)
                mReleasedAt = Environment.TickCount;
            mPressed = false;
            mDragging = false;
        }

        /// <summary>
        /// Draws the box and its content on the editor's display while it shows.
        /// </summary>
        public void Render()
        {
            if (mPressed || Hold)
            {
                HoldValue = 1;
                mReleasedAt = Environment.TickCount;
            }
            else if (HoldValue > 0)
            {
                HoldValue = Math.Max(0, 1 - (Environment.TickCount - mReleasedAt) / FADE_MILLISECONDS);
            }
            if (HoldValue <= 0)
                return;

            IGraphicsDevice canvas = mGui.Display.GraphicsDevice;
            Vector4 bound = new Vector4(X, Y, X + Width, Y + Height);
            Color color = BackgroundColor;
            color.A = (byte)(color.A * HoldValue);
            canvas.Draw(ref bound, color);
            OnRender(canvas, bound);
        }

        /// <summary>
        /// Draws the dialog's content inside its bound.
        /// </summary>
        protected abstract void OnRender(IGraphicsDevice canvas, Vector4 dialogBound);
    }
}
