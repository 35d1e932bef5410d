/*
 * Draws a rotary dial: a ring of tick marks across an angular sweep, a filled knob, and a pointer
 * whose angle tracks Value within MinValue..MaxValue. Horizontal mouse drags change Value: each
 * move event adds a share of the range that grows with the x movement. The result is clamped,
 * optionally rounded, and written back through the Value setter. That setter raises OnValueChanged
 * and recomputes the pointer angle and drag accumulator in OnValueUpdated, which Render then
 * reads. An optional UndoRedoDspPluginInstance is told about mouse down and up, and its
 * ChangedByUser flag is raised while a drag sets Value.
 */
using System;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspHost;
using ValraVo.Graphics;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.Manager;
using ValraVo.Resources;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// A simple Dial.
    /// </summary>
    public class DialButton : Panel, IMinMaxValueControl
    {
        /// <summary>
        /// One shape drawer is kept for the control's lifetime, and Render points it at whichever
        /// canvas it is given.
        /// </summary>
        private ShapesManager mShapes = new ShapesManager();
        private const double TO_RADIAN = 0.017453292519943295;

        /// <summary>
        /// Number of intervals between ticks; Render draws mIndicators + 1 ticks so both ends of
        /// the sweep get a mark.
        /// </summary>
        private int mIndicators = 16;
        private Color mIndicatorColor = GlobalColors.BaseAudioColor;
        private Color mPointerColor = GlobalColors.BaseAudioColor;
        private Color mDialColor = SharpDepend.Datatypes.Color.Gray;

        #region ValraVo.Graphics.EntityProperties Entity parsing

        /// <summary>
        /// Registers the four appearance fields by display name, each with a setter and getter
        /// lambda, so entity parsing can read and write them on any DialButton instance.
        /// </summary>
        static DialButton()
        {
            DefinedProperties.AddProperty("Indicators",
                new EntityInteger<DialButton>((obj, value) => obj.mIndicators = value,
                    (obj) => obj.mIndicators));
            DefinedProperties.AddProperty("Indicators color",
                new EntityColor<DialButton>((obj, value) => obj.mIndicatorColor = value,
                    (obj) => obj.mIndicatorColor));
            DefinedProperties.AddProperty("Pointer color",
                new EntityColor<DialButton>((obj, value) => obj.mPointerColor = value,
                    (obj) => obj.mPointerColor));
            DefinedProperties.AddProperty("Dial color",
                new EntityColor<DialButton>((obj, value) => obj.mDialColor = value,
                    (obj) => obj.mDialColor));
        }

        #endregion

        #region Implementation of ValueControl

        /// <summary>
        /// Set only through SetParameter; while null, the mouse handlers change Value without
        /// notifying any plugin instance.
        /// </summary>
        private UndoRedoDspPluginInstance mControlledBy = null;
        /// <summary>
        /// Position of Value within the range as a fraction of 2π; Render scales it down to the
        /// configured sweep.
        /// </summary>
        private double mAngleValue;
        /// <summary>
        /// Assigning the current value does nothing, so OnValueChanged fires only on a real change,
        /// before the angle and drag accumulator are refreshed.
        /// </summary>
        public double Value
        {
            get { return mValue; }
            set
            {
                if (mValue != value)
                {
                    mValue = value;

                    if (OnValueChanged != null)
                        OnValueChanged(this, value);
                    OnValueUpdated();
                }
            }
        }

        private double mValue = 0;

        /// <summary>
        /// Changing a bound recomputes the pointer angle but does not clamp the current Value into
        /// the new range.
        /// </summary>
        public double MaxValue
        {
            get { return mMaxValue; }
            set
            {
                if (mMaxValue != value)
                {
                    mMaxValue = value;
                    OnValueUpdated();
                }
            }
        }

        private double mMaxValue = 0;

        public double MinValue
        {
            get { return mMinValue; }
            set
            {
                if (mMinValue != value)
                {
                    mMinValue = value;
                    OnValueUpdated();
                }
            }
        }

        private double mMinValue = 0;

        /// <summary>
        /// The event that will be fired if the Value has changed.
        /// </summary>
        public event EventOnValueChanged OnValueChanged;

        /// <summary>
        /// The starting angle.
        /// </summary>
        public int IndicatorStartAngle
        {
            get;
            set;
        }

        /// <summary>
        /// The ending angle.
        /// </summary>
        public int IndicatorEndAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Set this property to represent the value as a integer.
        /// </summary>
        public bool AsInteger
        {
            get;
            set;
        }

        /// <summary>
        /// Only controlledBy is stored; the parameter argument is not read here.
        /// </summary>
        internal void SetParameter(ParameterProperties parameter,
            UndoRedoDspPluginInstance controlledBy)
        {
            mControlledBy = controlledBy;
        }

        /// <summary>
        /// Resyncs the drag accumulator with Value, so an outside Value assignment becomes the new
        /// starting point for dragging.
        /// </summary>
        private void OnValueUpdated()
        {
            mInternallyValue = this.Value;
            // Example: Min 0, Max 10, Value 5 gives 2π / 10 × 5 = π.
            mAngleValue = 2 * Math.PI / (MaxValue - MinValue) * (this.Value - this.MinValue);
        }

        #endregion

        #region Implementation of ImageControl

        /// <summary>
        /// Create a new instance of this control.
        /// </summary>
        /// <param name="engineCore"></param>
        public DialButton(BasicGuiManager engineCore) : base(engineCore)
        {
            BackgroundColor = Color.Transparent;
            mShapes.SetGraphicsDevice(engineCore.Display.GraphicsDevice);

            // Default sweep of 270 degrees, from 45 to 315.
            IndicatorStartAngle = 45;
            IndicatorEndAngle = 315;

            // The handlers are attached in the constructor and are never detached in this class.
            Events.OnMousePressing2 += Events_OnMousePressing;
            Events.OnMouseMoving += Events_OnMouseMoving;
            Events.OnMouseUnpressing += Events_OnMouseUnpressing;
        }

        /// <summary>
        /// Is executed after the rendering of the GUI-Element.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="parent"></param>
        public override void AfterRender(IGraphicsDevice canvas, Parent parent)
        {
            base.AfterRender(canvas,parent);
        }

        /// <summary>
        /// The rendering operation.
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="parent"></param>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            if (Visible)
            {
                base.Render(canvas, parent);
                // Rebinds the drawer to the current canvas on every frame, after the constructor's
                // initial binding.
                mShapes.SetGraphicsDevice(canvas);
                mShapes.BeginDraw();

                var x = parent.X + ActualX;
                var y = parent.Y + ActualY;
                double w = ActualWidth;
                double h = ActualHeight;

                // Sizes come from the height alone: dial radius is half the height, and the knob
                // and ticks use 60% of that.
                double radius = (h * 0.5);
                double indicatorsRadius = radius * 0.6;

                double middleX = x + w * 0.5;
                double middleY = y + h * 0.5;


                // The shadow circle is shifted right and down by 10% of the radius from the
                // centre.
                double offsetX = x + w * 0.5 + radius * 0.1;
                double offsetY = y + h * 0.5 + radius * 0.1;

                // Multiplying by 0.002777… is dividing by 360, so this is the sweep as a fraction
                // of a full turn: 270 / 360 = 0.75 by default.
                double indicatorSize = 0.002777777777777778 * (IndicatorEndAngle - IndicatorStartAngle);
                int count = mIndicators;
                // Example with 16 intervals and the default sweep: degree steps by 22.5, scaled by
                // 0.75 to 16.875°, so ticks i = 0..16 land at 45°, 61.875°, … 315°.
                for (int i = 0; i < count+1; i++)
                {
                    double degree = 360.0 / count * i;
                    double angle = IndicatorStartAngle * TO_RADIAN + TO_RADIAN * degree * indicatorSize;
                    // Direction (-sin, cos) puts angle 0 along +y and turns toward -x as the angle
                    // grows; the pointer below uses the same convention.
                    double directionX = -Math.Sin(angle);
                    double directionY = Math.Cos(angle);
                    // Each tick runs radially from 1.1 to 1.3 times the knob radius, just outside
                    // the knob.
                    double x1 = middleX + directionX * indicatorsRadius * 1.1;
                    double y1 = middleY + directionY * indicatorsRadius * 1.1;
                    double x2 = middleX + directionX * indicatorsRadius * 1.3;
                    double y2 = middleY + directionY * indicatorsRadius * 1.3;

                    mShapes.DrawLine(x1, y1, x2, y2, mIndicatorColor);
                }

                // Drawn after the ticks and before the knob, so the knob covers the shadow's
                // centre.
                var shadowColor = new Color(180, 0, 0, 0);
                mShapes.DrawSimpleCircle(offsetX, offsetY, radius, shadowColor, Color.Transparent);

                mShapes.DrawFilledCircle(middleX, middleY, indicatorsRadius, mDialColor, Color.Black);

                // Example: mAngleValue π × 0.75 = 135°, plus the 45° start gives 180°, the middle
                // of the default sweep.
                double dirX = -Math.Sin(IndicatorStartAngle * TO_RADIAN + mAngleValue * indicatorSize);
                double dirY = Math.Cos(IndicatorStartAngle * TO_RADIAN + mAngleValue * indicatorSize);

                // The pointer runs from 40% to 90% of the knob radius, so it stays inside the
                // knob.
                double posXStart = middleX + dirX * indicatorsRadius * 0.4;
                double posYStart = middleY + dirY * indicatorsRadius * 0.4;

                double posXEnd = middleX + dirX * indicatorsRadius * 0.9;
                double posYEnd = middleY + dirY * indicatorsRadius * 0.9;

                mShapes.DrawLine(posXStart, posYStart, posXEnd, posYEnd, mPointerColor);

                mShapes.EndDraw();
            }
        }

        /// <summary>
        /// Last x seen by the press or move handler; each move measures its delta from here and
        /// then stores the new x.
        /// </summary>
        private double mMouseDownX = 0;
        /// <summary>
        /// Unrounded drag accumulator; it keeps fractional progress that an AsInteger Value cannot
        /// hold.
        /// </summary>
        private double mInternallyValue = 0;

        private bool Events_OnMousePressing(object sender, double x, double y, int id)
        {
            
            // Tells the plugin instance a gesture has begun, so later moves can be grouped with
            // it.
            if (mControlledBy != null)
            {
                mControlledBy.MouseDown();
                mControlledBy.ChangedByUser = true;
            }

            mMouseDownX = x;
            
            if (mControlledBy != null)
                mControlledBy.ChangedByUser = false;

            return true;
        }

        private void Events_OnMouseMoving(object sender, double x, double y, int id)
        {
            if (mControlledBy != null)
            {
                mControlledBy.ChangedByUser = true;
            }

            double delta = x - mMouseDownX;
            // A 300-unit horizontal move spans the full range: with Min 0 and Max 10, moving 30
            // units right adds 1.
            double distance = (this.MaxValue - MinValue) / (300) * delta;
            
            // The accumulator is clamped to the bounds, so dragging past an end leaves it at that
            // end and reversing starts back from there at once.
            if (mInternallyValue + distance > MaxValue)
            {
                 mInternallyValue =MaxValue;
            }else if (mInternallyValue + distance < MinValue)
            {
                mInternallyValue = MinValue;
            }
            else
            {
                mInternallyValue+= distance;    
            }
            

            // Rounds half up. While the rounded Value is unchanged,
            // mInternallyValue keeps the fraction; once Value changes, OnValueUpdated snaps it to
            // the integer. So 2.4 shows 2, and +0.2 then gives 2.6, which shows 3 and resets the
            // accumulator to 3.
            if (AsInteger)
                Value = (int)Math.Floor(mInternallyValue+0.5);
            else
                Value = mInternallyValue;
            
            // Makes the next move's delta incremental rather than measured from the press point.
            mMouseDownX = x;

            if (mControlledBy != null)
            {
                mControlledBy.ChangedByUser = false;
            }
        }

        private void Events_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            // Ends the gesture on the plugin instance, if one is set.
            mControlledBy?.MouseUp();
        }

        #endregion
    }
}
