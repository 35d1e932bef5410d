using System;
using SharpDepend.Datatypes;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;

namespace ValraVo.PageControls
{
    /// <summary>
    /// Drum pad button with a bar along the bottom whose width shows the hit velocity. After
    /// release the bar shrinks by SPEED on each UpdateDrum call.
    /// </summary>
    class DrumKey : Button
    {
        private Panel mVelocityDisplay;

        /// <summary>
        /// Current velocity value shown by the velocity display.
        /// </summary>
        private double mValue;

        /// <summary>
        /// Set to true while pressed.
        /// </summary>
        private bool mPressing;

        /// <summary>
        /// Used so that MouseDown and MouseUp doesn't mess things up with eachother.
        /// </summary>
        private int mPressedTimes;

        /// <summary>
        /// Mouse button down flag.
        /// </summary>
        private bool mMouseDown;

        /// <summary>
        /// flag set to true when pressed.
        /// </summary>
        private bool mFirstPressTick;

        /// <summary>
        /// Original color of background.
        /// </summary>
        private Color mOriginalColor;

        /// <summary>
        /// Reduces value.
        /// Less value = larger shadow.
        /// </summary>
        private const double SPEED = 0.1;

        public DrumKey(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            // shows the characterize area of the drum key
            mVelocityDisplay = new Panel(engineCore, true);
            mVelocityDisplay.BackgroundColor = Color.LightSkyBlue;
            mVelocityDisplay.DimensionInProcent = true;
            mVelocityDisplay.Y = 90;
            mVelocityDisplay.Width = 100;
            mVelocityDisplay.Height = 10;
            AddPart(mVelocityDisplay);

            // the shadow design in the characterize area
            Panel shadowDesign = new Panel(engineCore, true);
            shadowDesign.BackgroundColor = new Color(10, 255, 255, 255);
            shadowDesign.DimensionInProcent = true;
            shadowDesign.X = 10;
            shadowDesign.Y = 10;
            shadowDesign.Width = 80;
            shadowDesign.Height = 80;
            shadowDesign.Touchable = false;
            AddPart(shadowDesign);


            // The bar starts full (value 1, width 100%) and shrinks only once UpdateDrum runs
            // while the pad is not pressed.
            mValue = 1;
            SetPressedBackgroundColor(Color.LightSkyBlue);
            SetBackgroundColor(Color.DarkGray);
            // Read back after SetBackgroundColor so Unpress and ResetPressing restore this exact
            // colour. SetKeyColor captures it again.
            mOriginalColor = GetButtonColor();
        }



        /// <summary>
        /// Sets the key color of the drum.
        /// </summary>
        /// <param name="color">Color.</param>
        public void SetKeyColor(Color color)
        {
            color.A = 255;
            mVelocityDisplay.BackgroundColor = color;

            Color internalColor = color.Grayed(0.9);
            internalColor *= 0.5;
            // Alpha is forced to 255 after the scaling, so the background stays fully opaque
            // whatever the multiply does to it.
            internalColor.A = 255;
            SetBackgroundColor(internalColor);
            mOriginalColor = GetButtonColor();
        }

        /// <summary>
        /// Mouses the down.
        /// </summary>
        /// <returns><c>true</c>, if down was be moused, <c>false</c> otherwise.</returns>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="id">Identifier.</param>
        public override bool OnMouseDown(double x, double y, int id)
        {
            mMouseDown = true;
            // Mouse and touch presses always count as full velocity 127.
            Press(127);
            return base.OnMouseDown(x, y, id);
        }

        /// <summary>
        /// Ons the mouse up.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="id">Id of finger</param>
        public override void OnMouseUp(double x, double y, int id)
        {
            // Only a mouse up that follows this control's own mouse down calls Unpress. Without
            // this check a stray release would take a count from another source's press.
            if (mMouseDown)
            {
                Unpress();
                mMouseDown = false;
            }
            base.OnMouseUp(x, y, id);
        }

        /// <summary>
        /// Press the specified barVelocity.
        /// </summary>
        /// <param name="velocity">Bar velocity.</param>
        public void Press(byte velocity)
        {
            // Counts overlapping presses, such as a mouse press and a Press call from elsewhere.
            // The pad stays lit until every press has been matched by an Unpress.
            mPressedTimes += 1;
            // Keeps the strongest hit until the decay runs. For example, velocity 64 gives 64 /
            // 127 ≈ 0.504, and a later hit at 32 leaves the value at 0.504.
            mValue = Math.Max(mValue, velocity / 127.0);
            mPressing = true;
            SetButtonColor(Color.White);
            // The width is a percentage because DimensionInProcent is set. Velocity 127 gives 100
            // and 64 gives about 50.4.
            mVelocityDisplay.Width = 100 * mValue; // opacity = 100 = alpha 255.
            mFirstPressTick = true;
        }

        /// <summary>
        /// Unpress this instance.
        /// </summary>
        public void Unpress()
        {
            mPressedTimes -= 1;
            // The count is clamped at 0, so extra Unpress calls cannot push it negative and
            // swallow the next press.
            if (mPressedTimes <= 0)
            {
                mPressedTimes = 0;
                mPressing = false;
                SetButtonColor(mOriginalColor);
            }
        }

        /// <summary>
        /// Update shadow.
        /// </summary>
        public void UpdateDrum()
        {
            if (!mPressing && mValue != 0)
            {
                // Starting from 1.0 and taking 0.1 per call, the bar reaches 0 after about ten
                // calls. The clamp below keeps rounding from leaving a negative width.
                mValue -= SPEED;

                if (mValue < 0)
                {
                    mValue = 0;
                }

                mVelocityDisplay.Width = 100 * mValue;
            }
        }

        /// <summary>
        /// Clears everything at once with no decay, whatever the press count.
        /// </summary>
        internal void ResetPressing()
        {
            mPressing = false;
            mPressedTimes = 0;
            mPressing = false;
            SetButtonColor(mOriginalColor);
            mValue = 0;
            mVelocityDisplay.Width = 0;
            mFirstPressTick = false;
        }

        public override void Render(SharpDepend.IGraphicsDevice canvas, Parent parent)
        {
            base.Render(canvas, parent);

            // Press sets White, and the first render after it switches to Gray. If every press was
            // already released before that render, the original colour is restored instead.
            if (mFirstPressTick)
            {
                SetButtonColor(Color.Gray);
                mFirstPressTick = false;

                if (mPressedTimes <= 0)
                {
                    SetButtonColor(mOriginalColor);

                }

            }
        }
    }
}
