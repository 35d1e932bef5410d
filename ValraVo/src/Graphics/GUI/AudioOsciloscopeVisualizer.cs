/*
 * Draws the left channel as a waveform line across the full width, plus a marker bar that grows
 * from the horizontal center according to Value. Each sample is clamped to -1..1 and mapped to a
 * vertical position. When there are no samples, a flat line is drawn at mid-height.
 */
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    public class AudioOsciloscopeVisualizer<TUIElement> : BaseAudioVisualizer<TUIElement> where TUIElement : class
    {
        public double[] AudioLeft { set; get; }
        public double[] AudioRight { set; get; }

        /// <summary>
        /// Parameter is between -1 and 1
        /// </summary>
        public event System.Action<double> OnPanChanged;

        public AudioOsciloscopeVisualizer(IValraVoApplication application, TUIElement element) : base(application, element, 1, -1)
        {
            
        }

        protected override void OnRender()
        {
            base.Graphics.GraphicsDevice.BeginRender();

            double h = base.Graphics.GraphicsDevice.RenderHeight * 0.5;

            if (AudioLeft != null)
            {
                // Each sample gets an equal slice of the width: 200 pixels over 400 samples gives
                // 0.5 pixels per step.
                double w = (double)base.Graphics.GraphicsDevice.RenderWidth / (double)AudioLeft.Length;

                Vector2 a = new Vector2();

                for (int i = 0; i < AudioLeft.Length; i++)
                {
                    double value = AudioLeft[i];
                    if (value > 1)
                        value = 1;
                    if (value < -1)
                        value = -1;

                    // A clamped value of -1 maps to y 0, 0 maps to mid-height and 1 maps to the
                    // full height; with a height of 100, a sample of 0.5 gives y 75.
                    Vector2 b = new Vector2(w * i, (value * base.Graphics.GraphicsDevice.RenderHeight * 0.5) + h);

                    // On the first sample the previous point is set to the current one, so the
                    // first segment has zero length.
                    if (i == 0) a = b;

                    base.Graphics.GraphicsDevice.DrawLine(b, a, this.VisualColor);

                    a = b;
                }
            }
            else
            {
                Vector2 a = new Vector2(0, h);
                Vector2 b = new Vector2(base.Graphics.GraphicsDevice.RenderWidth, h);
                base.Graphics.GraphicsDevice.DrawLine(a, b, this.VisualColor);
            }

            Vector4 pro = new Vector4();
            // Y1 is still 0 here, so the marker spans the full height.
            pro.Y2 = base.Graphics.GraphicsDevice.RenderHeight - pro.Y1;

            // A positive Value extends the marker right from the center, otherwise it extends
            // left: with a width of 200, Value 0.5 covers 100 to 150 and Value -0.5 covers 50 to
            // 100.
            if (Value > 0)
            {
                pro.X1 = base.Graphics.GraphicsDevice.RenderWidth * 0.5;
                pro.X2 = (base.Graphics.GraphicsDevice.RenderWidth * 0.5 * Value) + pro.X1;
            }
            else
            {
                double width = base.Graphics.GraphicsDevice.RenderWidth * 0.5 * -Value;
                pro.X1 = base.Graphics.GraphicsDevice.RenderWidth * 0.5 - width;
                pro.Width = width;
            }

            Color colorMaker = MarkerColor;
            base.Graphics.GraphicsDevice.Draw(ref pro, colorMaker);

            base.Graphics.GraphicsDevice.EndRender();
        }
    }
}
