/*
 * A floating dialog that shows details for one equalizer band. It has four text lines (band
 * number, type, frequency and Q) and two dials bound to that band's Q and type parameters.
 * SelectParameter chooses the band and rebinds the dials, SetColor derives the theme colours, and
 * OnRender lays everything out again from the dialog bounds each time it runs. The mouse handlers
 * route a press to a dial when one accepts it. The following moves and the release then go to the
 * dials instead of the base dialog.
 */
using System;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Simple;

namespace DefaultDspPlugins.UI.Effects
{
    class ParameterInfoDialog : FloatDialog
    {
        /// <summary>
        /// The owning equalizer UI. Its FreeEqualizer arrays supply the label text and the dial
        /// parameters, indexed by m_selected_parameter.
        /// </summary>
        FreeEqualizerUI m_eq;
        
        Label m_label;
        /// <summary>
        /// Zero-based band index into the FreeEqualizer parameter arrays. It is shown one-based, so
        /// 0 renders as "Parameter 1".
        /// </summary>
        int m_selected_parameter;

        System.Random m_colorThemeRandom;

        /// <summary>
        /// Per SelectParameter, the left dial edits the selected band's Q and the right dial edits
        /// its type. The constructor turns off the dials' own labels because OnRender draws the
        /// text lines above them.
        /// </summary>
        DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls.Dial m_q_slider1;
        DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls.Dial m_q_slider2;

        Color backgroundColor;
        Color textColor;
        Color textColor2;

        /// <summary>
        /// m_isInside records whether the last press was taken inside the dialog. m_sliderTouch
        /// records whether a dial accepted that press, and it routes the later moves and the
        /// release.
        /// </summary>
        bool m_isInside;
        bool m_sliderTouch;

        public ParameterInfoDialog(FreeEqualizerUI ui):base(ui.Gui)
        {
            m_colorThemeRandom = new Random(8);
            
            m_label = new Label(ui.Gui);
            m_eq = ui;

            m_q_slider1 = new DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls.Dial(ui.Gui);
            m_q_slider2 = new DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls.Dial(ui.Gui);

            m_q_slider1.RenderValueLabel = false;
            m_q_slider1.RenderLabel = false;

            m_q_slider2.RenderValueLabel = false;
            m_q_slider2.RenderLabel = false;

            m_q_slider1.IndicatorColor = Color.Orange;
            m_q_slider2.IndicatorColor = Color.Orange;

            m_q_slider1.PointerColor = Color.Orange;
            m_q_slider2.PointerColor = Color.Orange;
        }

        public void SetColor(Color baseColor)
        {
           
            // The base colour is scaled to 5% and alpha is then forced to 220, which gives a dark,
            // mostly opaque background for any hue.
            backgroundColor = baseColor * 0.05;
            backgroundColor.A = 220;
            textColor = baseColor.Grayed(0.6).Normalized;

            // The primary text colour is nudged toward green and slightly toward red, then alpha
            // is fixed at 200.
            textColor.G += 30;
            textColor.R += 20;
            textColor.A = 200;

            textColor2 = baseColor.Stretch.Grayed(0.7).Normalized;

            // The secondary colour is used for the Type, Freq and WB lines.
            textColor2.R -= 20;
            textColor2.A = 200;

          
            m_q_slider1.BackgroundColor = baseColor * 0.5;
            m_q_slider2.BackgroundColor = baseColor * 0.5;
            m_q_slider1.DialColor = new Color(34, 34, 34);
            m_q_slider2.DialColor = new Color(34, 34, 34);

        }

        public override bool MouseDown(double x, double y)
        {
            // This is reset on every press so that it reflects only this press.
            m_sliderTouch = false;

            if (IsInside(x, y))
            {
                m_isInside = true;

                // The || short-circuits, so the second dial sees the press only if the first
                // declined it, and at most one dial starts a drag.
                m_sliderTouch = ((BaseObject)m_q_slider1).MouseDown(x, y, 0) || ((BaseObject)m_q_slider2).MouseDown(x, y, 0);

                if (m_sliderTouch)
                {
                    // The press is consumed by the dial, and the base MouseDown is skipped. Hold
                    // stays set until MouseUp.
                    Hold = true;
                    return m_sliderTouch;
                }
            }

            // Presses outside the dialog, and presses inside it that miss both dials, clear
            // m_isInside and go to the base handler.
            m_isInside = false;
            return base.MouseDown(x, y);
        }

        public override void MouseMove(double x, double y)
        {
            // While a dial holds the press, both dials get every move. Otherwise the move reaches
            // the base dialog only when m_isInside is false.
            if (m_sliderTouch)
            {
                ((BaseObject)m_q_slider1).MouseMove(x, y, 0);
                ((BaseObject)m_q_slider2).MouseMove(x, y, 0);
            }
            else if (!m_isInside)
            {
                base.MouseMove(x, y);
            }
        }

        public override void MouseUp(double x, double y)
        {
            // Hold is cleared and the base release runs first, before the dials are released.
            Hold = false;
            base.MouseUp(x, y);

            if (m_sliderTouch)
            {
                ((BaseObject)m_q_slider1).MouseUp(x, y, 0);
                ((BaseObject)m_q_slider2).MouseUp(x, y, 0);
                m_sliderTouch = false;
            }
        }

        protected override void OnRender(IGraphicsDevice canvas, Vector4 dialogBound)
        {
            // The shared parent is given the current canvas resolution before the label and dials
            // render against it.
            var parent = Parent.Default;
            parent.SetResolution(canvas.RenderWidth, canvas.RenderHeight);

            

            BackgroundColor = backgroundColor; 

            m_label.TextColor = textColor;

            // Text lines occupy the top half, starting at 5%, 19%, 29% and 40% of the height. The
            // dials share the lower part from 50%, each 45% tall. For a dialog 200 high, the dials
            // start at Y1+100 and are 90 tall.
            m_label.X = dialogBound.X1 + 10;
            m_label.Width = dialogBound.Width - 10;

            m_label.AutoSize = true;

            m_label.Y = dialogBound.Y1 + 5;
            m_label.Height = dialogBound.Height * 0.15;
            // One Label is reused for all four lines. Each line reassigns position, text and
            // colour, then renders immediately.
            m_label.Text = string.Format("Parameter {0}",m_selected_parameter + 1);
            ((BaseObject)m_label).Render(canvas,parent);

            m_label.TextColor = textColor2;

            m_label.Y = dialogBound.Y1 + dialogBound.Height * 0.19;
            m_label.Height = dialogBound.Height * 0.10;

            // All three lookups use the same index, so m_selected_parameter must be valid in the
            // ParameterType, ParameterFrequency and Q arrays.
            ParameterProperties type = m_eq.FreeEqualizer.ParameterType[m_selected_parameter];
            m_label.Text = string.Format("Type: {0}",type.Display);
            ((BaseObject)m_label).Render(canvas, parent);

            m_label.Y = dialogBound.Y1 + dialogBound.Height * 0.29;
            m_label.Height = dialogBound.Height * 0.10;

            ParameterProperties freq = m_eq.FreeEqualizer.ParameterFrequency[m_selected_parameter];
            m_label.Text = string.Format("Freq: {0}",freq.Display);
            ((BaseObject)m_label).Render(canvas, parent);

            m_label.Y = dialogBound.Y1 + dialogBound.Height * 0.4;
            m_label.Height = dialogBound.Height * 0.10;

            ParameterProperties span = m_eq.FreeEqualizer.Q[m_selected_parameter];
            m_label.Text = string.Format("WB: {0}",span.Display);
            ((BaseObject)m_label).Render(canvas, parent);

            m_q_slider1.X = dialogBound.X1 + 10;
            // The left dial is half the width minus a 10 inset. The right one starts 10 past the
            // midpoint and is 20 narrower. For a width of 300 the left spans X1+10 to X1+150 and
            // the right spans X1+160 to X1+290.
            m_q_slider1.Width = dialogBound.Width * 0.5 - 10;

            m_q_slider1.Y = dialogBound.Y1 + dialogBound.Height * 0.5;
            m_q_slider1.Height = dialogBound.Height * 0.45;

            ((BaseObject)m_q_slider1).Render(canvas,parent);

            m_q_slider2.X = dialogBound.X1 + 10 + dialogBound.Width * 0.5;
            m_q_slider2.Width = dialogBound.Width * 0.5 - 20;

            m_q_slider2.Y = dialogBound.Y1 + dialogBound.Height * 0.5;
            m_q_slider2.Height = dialogBound.Height * 0.45;

            ((BaseObject)m_q_slider2).Render(canvas, parent);
        }

        public void SelectParameter(int p)
        {
            // The dials are bound first, and then min, max and current raw value are assigned from
            // the same parameter so the dial's range matches the band.
            m_selected_parameter = p;

            m_q_slider1.SetParameter(m_eq.FreeEqualizer.Q[p], m_eq, null);
            m_q_slider1.MaxValue = m_eq.FreeEqualizer.Q[m_selected_parameter].MaxValue;
            m_q_slider1.MinValue = m_eq.FreeEqualizer.Q[m_selected_parameter].MinValue;
            m_q_slider1.Value = m_eq.FreeEqualizer.Q[m_selected_parameter].RawValue;

            m_q_slider2.SetParameter(m_eq.FreeEqualizer.ParameterType[p], m_eq, null);
            m_q_slider2.MaxValue = m_eq.FreeEqualizer.ParameterType[m_selected_parameter].MaxValue;
            m_q_slider2.MinValue = m_eq.FreeEqualizer.ParameterType[m_selected_parameter].MinValue;
            m_q_slider2.Value = m_eq.FreeEqualizer.ParameterType[m_selected_parameter].RawValue;
        }
    }
}
