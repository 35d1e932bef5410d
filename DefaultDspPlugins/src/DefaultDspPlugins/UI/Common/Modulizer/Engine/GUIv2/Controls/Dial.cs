/*
 * Draws a rotary knob: tick marks on an arc, a filled dial with a pointer, a name label above and
 * a value label below. A horizontal drag changes the value. OnValueUpdated turns the value into a
 * fraction of a full turn in mAngleValue and refreshes both label texts. Render scales mAngleValue
 * by the start-to-end angle span so the pointer sweeps only that arc. The mouse handlers bracket
 * each change with the base class gesture helpers so the undo instance sees user edits.
 */
using System;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.Manager;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls
{
    public class Dial : BaseModulizerControl
    {
        /// <summary>
        /// Degrees-to-radians factor.
        /// </summary>
        private const double TO_RADIAN = (Math.PI)/180d;

        public Color IndicatorColor { get; set; } = Color.Black;

        public Color PointerColor { get; set; } = Color.Black;

        public Color DialColor { get; set; } = Color.Gray;

        private ShapesManager mShapes = new ShapesManager();

        public int IndicatorStartAngle { get; set; }
        public int IndicatorEndAngle { get; set; }

        /// <summary>
        /// Value as a fraction of a full turn in radians (0 to 2π); Render scales it by angleRange.
        /// </summary>
        private double mAngleValue;

        private Label mLabel;
        private Label mLabel2;

        /// <summary>
        /// Packed flags; bit 0 holds AsInteger.
        /// </summary>
        private BitVector8 mBools;

        public bool AsInteger
        {
            get { return mBools.Value0; }
            internal set { mBools.Value0 = value; }
        }

        /// <summary>
        /// Invoked when the value of this dial is updated to get the text of the value label.
        /// When not set, <c>Value</c> will be automatically set to the label.
        /// </summary>
        public event Func<string> OverrideDisplayOnvValueChanged;


        public string OverrideLabel { get; set; }

        public Dial(BasicGuiManager engineCore) : base(engineCore)
        {
            mShapes.SetGraphicsDevice(engineCore.Display.GraphicsDevice);
            IndicatorStartAngle = 45;
            IndicatorEndAngle = 315;

            Events.OnMousePressing2 += Events_OnMousePressing;
            Events.OnMouseMoving += Events_OnMouseMoving;

            Events.OnMouseUnpressing += Events_OnMouseUnpressing;

            mLabel = new Label(engineCore, true) {CenterText = true, AutoSize = true};
            mLabel2 = new Label(engineCore, true) {CenterText = true, AutoSize = true};

            RenderValueLabel = true;
            RenderLabel = true;
        }

        protected override void OnValueUpdated()
        {
            // Example: Min 0, Max 10, Value 5 gives 2π/10·5 = π. If MaxValue equals MinValue the
            // division is by zero.
            mAngleValue = (Math.PI*2)/(MaxValue - MinValue)*(Value - MinValue);

            if (OverrideLabel == null)
            {
                mLabel.Text = CurrentParameter == null ? string.Empty : CurrentParameter.Label;
            }
            else
            {
                mLabel.Text = OverrideLabel;
            }

            if (OverrideDisplayOnvValueChanged == null)
            {
                // Shows the value truncated toward zero to two decimals, e.g. -1.239 shows as
                // -1.23.
                mLabel2.Text = ((int)(Value * 100) / 100d).ToString();
            }
            else
            {
                mLabel2.Text = OverrideDisplayOnvValueChanged();
            }
        }

        /// <summary>
        /// Resets the drag accumulator to the new parameter's value, so the next drag starts there
        /// rather than from the old parameter.
        /// </summary>
        protected override void OnParameterChanged()
        {
            mInternallyValue = Value;
            AsInteger = CurrentParameter != null && CurrentParameter.IsInteger;
            OnValueUpdated();
        }

        /// <summary>
        /// Number of gaps between tick marks; Render draws one more tick than this so both arc ends
        /// get one.
        /// </summary>
        private int mIndicators = 16;

        public override void AfterRender(IGraphicsDevice canvas, Parent parent)
        {
            base.AfterRender(canvas, parent);
        }
        
        public event EventOnValueChanged OnValueChanged;

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            if (Visible)
            {
                base.Render(canvas, parent);

                mShapes.SetGraphicsDevice(canvas);
                mShapes.BeginDraw();

                double x = parent.X + ActualX;
                double y = parent.Y + ActualY;
                double w = ActualWidth;
                double h = ActualHeight;

                // The knob's size follows the height only: the tick ring lies at 1.1–1.3 and the
                // dial face at 0.6 of half the height.
                double radius = h*0.5;
                double radius2 = radius*0.6;
                double middleX = x + ActualWidth*0.5;
                double middleY = y + ActualHeight*0.5;

                // The unfilled outer circle is drawn offset down-right by a tenth of the radius.
                double middleX2 = x + ActualWidth*0.5 + radius*0.1;
                double middleY2 = y + ActualHeight*0.5 + radius*0.1;

                // Fraction of a full turn covered by the arc: with the defaults 45 and 315,
                // (315−45)/360 = 0.75.
                double angleRange = (1.0/360)*(IndicatorEndAngle- IndicatorStartAngle);

                Color outerCircle = new Color(180,0,0,0);

                // The label bands take the height left over after the dial face, e.g. height 100
                // gives radius2 30 and a label height of 100 − 81 = 19.
                double toolHeight = ActualHeight - radius2*2.8;
                double labelHeight = ActualHeight - radius2*2.7;

                double numberBegins = y+ActualHeight - labelHeight*0.9;

                GraphicsDeviceHelper.Draw(canvas, new Vector4(x + 1, y + 1, x + w - 2, y + RealHeight - 2), new Color(60, 34, 34, 34));
                GraphicsDeviceHelper.Draw(canvas, new Vector4(x + 1, y + 1, x + w - 2, y + labelHeight - 2), new Color(60, 34, 64, 127));
                GraphicsDeviceHelper.Draw(canvas,new Vector4(x+1,numberBegins,x+w-2,numberBegins+labelHeight-2), new Color(40, 34, 34, 54));



                for (int i = 0; i < mIndicators + 1; i++)
                {
                    // Tick i lies at start + i·(span/mIndicators); with 16 ticks and a 270° span
                    // they are 16.875° apart, the last one at 315°.
                    double percentOfAngle = (360.0/mIndicators)*i;

                    double angle = IndicatorStartAngle*TO_RADIAN + TO_RADIAN*percentOfAngle*angleRange;

                    // Angles are measured from the +y direction, with x = −sin, so increasing
                    // angle turns away from +x.
                    double sinPos1 = -Math.Sin(angle);
                    double cosPos1 = Math.Cos(angle);

                    double endX = middleX + sinPos1*radius2*1.1;
                    double endY = middleY + cosPos1*radius2*1.1;

                    double endX2 = middleX + sinPos1*radius2*1.3;
                    double endY2 = middleY + cosPos1*radius2*1.3;

                    mShapes.DrawLine(endX, endY, endX2, endY2, IndicatorColor);
                }

                mShapes.DrawSimpleCircle(middleX2, middleY2, radius, outerCircle, Color.Transparent);

                mShapes.DrawFilledCircle(middleX, middleY, radius2, DialColor,Color.Black);

                // Default example: value at mid-range gives 45° + π·0.75 rad (135°) = 180°, the
                // pointer opposite the +y direction.
                double sinPos = -Math.Sin(IndicatorStartAngle*TO_RADIAN + (mAngleValue) * angleRange);
                double cosPos = Math.Cos(IndicatorStartAngle*TO_RADIAN + (mAngleValue)*angleRange);

                double middX = middleX + sinPos*radius2*0.4;
                double middY = middleY + cosPos*radius2*0.4;

                double endX3 = middleX + sinPos*radius2*0.9;
                double endY3 = middleY + cosPos*radius2*0.9;

                mShapes.DrawLine(middX, middY, endX3, endY3, PointerColor);

                mShapes.EndDraw();

                if (RenderLabel)
                {
                    mLabel.Width = ActualWidth;
                    mLabel.Height = toolHeight;
                    mLabel.X = ActualX;
                    mLabel.Y = ActualY;

                    mLabel.Render(canvas, parent);
                }

                if (RenderValueLabel)
                {
                    mLabel2.Width = ActualWidth;
                    mLabel2.Height = labelHeight;
                    mLabel2.X = ActualX;
                    // Labels are placed relative to the parent, so the absolute numberBegins has
                    // parent.Y removed.
                    mLabel2.Y = numberBegins-parent.Y;

                    mLabel2.Render(canvas, parent);
                }
            }
        }

        public bool RenderValueLabel { get; set; }
        public bool RenderLabel { get; set; }

        /// <summary>
        /// The begin/end pair sends MouseDown to the undo instance and leaves ChangedByUser cleared
        /// until a move.
        /// </summary>
        private bool Events_OnMousePressing(object sender, double x, double y, int id)
        {
            MouseBeginDown();
            mMouseDownX = x;
            MouseEndDown();
            return true;
        }

        private double mMouseDownX = 0;

        private void Events_OnMouseMoving(object sender, double x, double y, int id)
        {
            MouseBeginMove();
            double xDif = x - mMouseDownX;
            // A 300-pixel drag spans the whole range, e.g. range 0–1 with a 30-pixel move adds
            // 0.1.
            double displace = (MaxValue - MinValue)/300.0*xDif;

            // Clamps the accumulator to [MinValue, MaxValue].
            if (mInternallyValue + displace > MaxValue)
            {
                mInternallyValue = MaxValue;
            }
            else if (mInternallyValue + displace < MinValue)
            {
                mInternallyValue = MinValue;
            }
            else
            {
                mInternallyValue += displace;
            }

            // The unrounded accumulator keeps small moves adding up, so integer dials still step;
            // floor(x + 0.5) rounds to the nearest whole number.
            if(AsInteger)
                Value = (int) Math.Floor(mInternallyValue + 0.5);
            else
                Value = mInternallyValue;

            // Storing the latest x makes each move event's delta incremental.
            mMouseDownX = x;
            MouseEndMove();
        }
        private double mInternallyValue;

        private void Events_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            MouseUp();
        }

        /// <summary>
        /// Registers the tick count and the three colours as editable properties.
        /// </summary>
        static Dial()
        {
            DefinedProperties.AddProperty("Indicators", new EntityInteger<Dial>((Dial obj, int value) => { obj.mIndicators = value; }, obj => obj.mIndicators));
            DefinedProperties.AddProperty("Indicators color", new EntityColor<Dial>((Dial obj, Color value) => { obj.IndicatorColor = value; }, obj => obj.IndicatorColor));
            DefinedProperties.AddProperty("Pointer color", new EntityColor<Dial>((Dial obj, Color value) => { obj.PointerColor = value; }, obj => obj.PointerColor));
            DefinedProperties.AddProperty("Dial color", new EntityColor<Dial>((Dial obj, Color value) => { obj.DialColor = value; }, obj => obj.DialColor));
        }
    }
}
