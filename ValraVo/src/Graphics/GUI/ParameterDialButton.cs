/*
 * Wraps a DialButton with a caption label above it and a value label below, and binds the dial to
 * a DSP parameter in both directions. SetParameter detaches the previous parameter and copies the
 * new parameter's RawValue into the dial. It then subscribes so that dial changes write RawValue
 * and refresh the value label, while parameter changes move the dial. Each side compares before
 * writing, so a change made on one side stops after one round trip. The static constructor
 * registers a "DspParameter" property for the type.
 */
using System;
using System.Linq;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.EntityProperties;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspHost;
using ValraVo.Graphics.Components.Interfaces;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    public class ParameterDialButton : Panel, IMinMaxValueControl
    {
        /// <summary>
        /// Holds the actual value and range; Value, MaxValue and MinValue only forward to it.
        /// </summary>
        public readonly DialButton DialButton;
        public int OldValueInteger { get; set; }
        Label lbl;
        Label lbl2;
        /// <summary>
        /// Last value passed to SetValue, used to skip relabelling when the same value arrives
        /// again.
        /// </summary>
        double m_lastValue = 0;
        ParameterProperties mParameter;
        UndoRedoDspPluginInstance mControlledBy;
        public double Value
        {
            get { return DialButton.Value; }
            set { DialButton.Value = value; }
        }
        public double MaxValue
        {
            get { return DialButton.MaxValue; }
            set { DialButton.MaxValue = value; }
        }
        public double MinValue
        {
            get { return DialButton.MinValue; }
            set { DialButton.MinValue = value; }
        }
        public event EventOnValueChanged OnValueChanged;

        public ParameterDialButton(BasicGuiManager gui)
            : base(gui, true)
        {
            BackgroundColor = Color.Transparent;
            // The 98 percent size with a 1 percent offset leaves a one percent margin on every
            // side of the background frame.
            var bg = new FramePanel(gui, true);
            bg.BackgroundColor = new Color(255, 22, 22, 22);
            bg.SetBorderColor(new Color(255, 45, 65, 90));
            bg.BorderSize = 6;
            bg.DimensionInProcent = true;
            bg.Width = 98;
            bg.Height = 98;
            bg.X = 1;
            bg.Y = 1;
            AddPart(bg);
            lbl = new Label(gui, true);
            lbl.TextColor = SharpDepend.Datatypes.Color.Gray;
            lbl.DimensionInProcent = true;
            lbl.CenterText = true;
            lbl.AutoSize = true;
            lbl.X = 0;
            lbl.Y = 2;
            lbl.Height = 20;
            lbl.Width = 100;
            lbl.SetText("Lbl");
            AddPart(lbl);

            lbl2 = new Label(gui, true);
            lbl2.TextColor = SharpDepend.Datatypes.Color.Gray;
            lbl2.DimensionInProcent = true;
            lbl2.CenterText = true;
            lbl2.AutoSize = true;
            lbl2.X = 0;
            lbl2.Y = 80;
            lbl2.Height = 20;
            lbl2.Width = 100;
            lbl2.SetText("Lbl2");
            AddPart(lbl2);
            DialButton = new DialButton(gui);
            DialButton.DimensionInProcent = true;
            DialButton.X = 0;
            DialButton.Y = 10;
            // The dial spans 10 to 90 percent of the height, between the caption at 2 percent and
            // the value label at 80 percent.
            DialButton.Height = 80;
            DialButton.Width = 100;
            AddComponent(DialButton);
        }

        public void SetParameter(ParameterProperties parameter, UndoRedoDspPluginInstance controlledBy)
        {
            // Old subscriptions are dropped first, so the previous parameter no longer moves this
            // dial and dial changes no longer write to it.
            if (mParameter != null)
            {
                mParameter.OnValueChanged -= MParameter_OnValueChanged;
                DialButton.OnValueChanged -= DialButton_OnDialValueChanged;
                DialButton.SetParameter(null, null);
            }
            mParameter = parameter;
            DialButton.AsInteger = parameter != null ? parameter.IsInteger : false;
            mControlledBy = controlledBy;
            if (parameter != null)
            {
                SetLabelText(mParameter.Label);
                // Assigned before DialButton_OnDialValueChanged is attached, so this assignment
                // cannot reach that handler through the event.
                DialButton.Value = mParameter.RawValue;
                DialButton.SetParameter(parameter, controlledBy);
                DialButton.OnValueChanged += DialButton_OnDialValueChanged;
                // Called directly to fill the value label; RawValue already equals the value, so
                // nothing is written back.
                DialButton_OnDialValueChanged(null, mParameter.RawValue);
                mParameter.OnValueChanged += MParameter_OnValueChanged;
            }
        }

        void MParameter_OnValueChanged(ParameterProperties obj)
        {
            if (DialButton.Value != obj.RawValue)
            {
                DialButton.Value = obj.RawValue;
                DialButton_OnDialValueChanged(null, obj.RawValue);
            }
        }

        /// <summary>
        /// mParameter is non-null here because this handler is attached, and called directly, only
        /// after a non-null parameter is stored.
        /// </summary>
        void DialButton_OnDialValueChanged(object sender, double value)
        {
            if (mParameter.RawValue != value)
            {
                mParameter.RawValue = value;
            }
            // Cuts to two decimals toward zero: 3.14159 gives 314 and then 3.14, and -1.239 gives
            // -1.23.
            var valueString = ((int)(value * 100.0) / 100.0f).ToString();
            lbl2.SetText(valueString);
        }

        void SetLabelText(string text)
        {
            lbl.SetText(text);
        }

        public void SetValue(double value)
        {
            // The float cast drops precision before the dial stores the value.
            DialButton.Value = (float)value;
            if (m_lastValue != value)
            {
                var valueString = DialButton.Value.ToString();
                // Keeps at most two digits after the last comma, so "0,12345" becomes "0,12"; a
                // string without a comma is shown whole.
                if (valueString.Contains(",") && (valueString.Length > valueString.LastIndexOf(',') + 3))
                {
                    valueString = valueString.Substring(0, valueString.LastIndexOf(',') + 3);
                }
                lbl2.SetText(valueString);
            }
            m_lastValue = value;
        }

        void SetValueMax(double value)
        {
            DialButton.MaxValue = (float)value;
        }

        void SetValueMin(double value)
        {
            DialButton.MinValue = (float)value;
        }

        public double GetValue()
        {
            return DialButton.Value;
        }

        static ParameterDialButton()
        {
            DefinedProperties.AddProperty("DspParameter", new EntityInteger<ParameterDialButton>(BaseObject_Set_DspParameter, BaseObject_Get_DspParameter));
        }

        private static void BaseObject_Set_DspParameter(ParameterDialButton obj, int value)
        {

        }

        private static int BaseObject_Get_DspParameter(ParameterDialButton obj)
        {
            return 0;
        }
    }
}
