/*
 * Shows a value as a filled bar inside a bordered panel and lets the user set it by pressing or
 * dragging across its width. Mouse x is mapped linearly onto MinValue..MaxValue and clamped by
 * Value, which also truncates to whole numbers when IsInteger is set; the bar's width is then
 * redrawn as a percentage. When SetParameter has supplied a plugin instance, a press calls
 * MouseDown and a release calls MouseUp. ChangedByUser is true only while each mouse-driven value
 * is applied. OnValueChanged fires only for mouse input, not when Value is assigned in code.
 */
using System;
using System.Linq;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Resources;
using SharpDepend.Datatypes;
using ValraVo.DspHost;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.Graphics.GUI
{
    public class HorizontalSlider : FramePanel, IMinMaxValueControl
    {
        UndoRedoDspPluginInstance mControlledBy;
        public bool IsInteger { get; set; }
        /// <summary>
        /// The bar width is a percentage of the slider: with MinValue 0, MaxValue 10 and value 2.5,
        /// 100 / 10 * 2.5 gives 25.
        /// </summary>
        void UpdateMeter()
        {
            var valueCount = maxValue - minValue;
            mMeter.Width = 100.0 / valueCount * (mValue - MinValue);
        }

        public HorizontalSlider(BasicGuiManager engineCore)
            : base(engineCore)
        {
            var borderColor = Color.LightSkyBlue;
            BackgroundColor = Color.Black;
            Touchable = true;
            SetBorderColor(borderColor);
            BorderSize = 2;
            // The bar is sized in percent at full height, and it is not touchable so presses reach
            // the slider itself.
            mMeter = new Panel(engineCore, true);
            mMeter.BackgroundColor = borderColor;
            mMeter.DimensionInProcent = true;
            mMeter.Height = 100;
            mMeter.Touchable = false;
            AddPart(mMeter);
            this.Events.OnMousePressing += Events_OnMousePressing;
            this.Events.OnMouseMoving += Events_OnMouseMoving;
            this.Events.OnMouseUnpressing += Events_OnMouseUnpressing;
        }

        /// <summary>
        /// Only the plugin instance is kept; the parameter argument is not stored.
        /// </summary>
        public void SetParameter(ParameterProperties parameter, UndoRedoDspPluginInstance controlledBy)
        {
            mControlledBy = controlledBy;
        }

        void Events_OnMousePressing(object sender, double x, double y, int id)
        {
            if (mControlledBy != null)
            {
                mControlledBy.MouseDown();
                mControlledBy.ChangedByUser = true;
            }
            // ChangedByUser is raised just around this call, so only the change made here is
            // marked as coming from the user.
            MouseValueSet(x);
            if (mControlledBy != null)
                mControlledBy.ChangedByUser = false;
        }

        void Events_OnMouseMoving(object sender, double x, double y, int id)
        {
            if (mControlledBy != null)
                mControlledBy.ChangedByUser = true;
            MouseValueSet(x);
            if (mControlledBy != null)
                mControlledBy.ChangedByUser = false;
        }

        void Events_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            if (mControlledBy != null)
                mControlledBy.MouseUp();
        }

        void MouseValueSet(double x)
        {
            // With MinValue 0, MaxValue 10, RealWidth 200 and RealX 50, a press at x 150 gives 10
            // / 200 * 100 + 0 = 5. Presses outside the bar give values outside the range, which
            // the Value setter clamps.
            var val = (maxValue - minValue) / RealWidth * (x - RealX) + minValue;
            // Rounds half up before the Value setter's (int), which then keeps it: 2.6 becomes 3
            // and -1.3 becomes -1.
            if (IsInteger)
                val = Math.Floor(val + 0.5);
            Value = val;
            if (OnValueChanged != null)
                OnValueChanged(this, mValue);
        }

        public double Alpha
        {
            get
            {
                return (double)BackgroundColor.A / 255.0;
            }
            set
            {
                // Alpha is kept within 0 to 1 and turned into a byte by truncation, so 0.5 gives
                // 127; the border takes the bar's colour with the new alpha.
                value = Math.Max(0.0, Math.Min(1.0, value));
                var col = BackgroundColor;
                col.A = (Byte)(value * 255.0);
                BackgroundColor = col;
                col = mMeter.BackgroundColor;
                col.A = (Byte)(value * 255.0);
                mMeter.BackgroundColor = col;
                SetBorderColor(col);
            }
        }

        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // Changing the range only redraws the bar; the stored value is not clamped again
                // until Value is next set.
                maxValue = value;
                UpdateMeter();
            }
        }

        public double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                UpdateMeter();
            }
        }

        public double Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Clamped first, then truncated toward zero when IsInteger is set.
                mValue = Math.Max(minValue, Math.Min(maxValue, value));
                if (IsInteger)
                    mValue = (int)mValue;
                UpdateMeter();
            }
        }

        private double maxValue;
        private double minValue;
        private double mValue;
        public event EventOnValueChanged OnValueChanged;

        private Panel mMeter;
    }
}
