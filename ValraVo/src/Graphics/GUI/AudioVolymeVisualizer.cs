/*
 * Draws two level bars, the left channel at 5 to 45 percent of the width and the right channel at
 * 55 to 95 percent. Each bar is as high as the mean absolute sample value scaled to the render
 * height. A full-width marker rectangle rises from the bottom to Value times the height. While
 * AudioLeft is null, only BeginRender and EndRender run.
 */
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    public class AudioVolymeVisualizer<TUIElement> : BaseAudioVisualizer<TUIElement> where TUIElement : class
    {
        public double[] AudioLeft { set; get; }
        public double[] AudioRight { set; get; }

        public event System.Action<double> OnVolymeChanged;

        public AudioVolymeVisualizer(IValraVoApplication application, TUIElement element)
            : base(application, element, 1, 0)
        {

        }

        protected override void OnRender()
        {
            base.Graphics.GraphicsDevice.BeginRender();

            if (AudioLeft != null)
            {
                Color visualColor = this.VisualColor;

                Vector4 rectangle = new Vector4();
                rectangle.X1 = base.Graphics.GraphicsDevice.RenderWidth / 100.0 * 5.0;
                rectangle.Width = base.Graphics.GraphicsDevice.RenderWidth / 100.0 * 40.0;
                CalculateAudioVolymeVisualizer(AudioLeft, ref rectangle);
                base.Graphics.GraphicsDevice.Draw(ref rectangle, visualColor);

                rectangle = new Vector4();
                rectangle.X1 = base.Graphics.GraphicsDevice.RenderWidth / 100.0 * 55.0;
                rectangle.Width = base.Graphics.GraphicsDevice.RenderWidth / 100.0 * 40.0;
                // Both channels are drawn once AudioLeft is set, so AudioRight must be non-null as
                // well.
                CalculateAudioVolymeVisualizer(AudioRight, ref rectangle);
                base.Graphics.GraphicsDevice.Draw(ref rectangle, visualColor);

                visualColor = this.MarkerColor;

                rectangle = new Vector4();
                rectangle.X1 = 0;
                rectangle.Width = base.Graphics.GraphicsDevice.RenderWidth;

                // Value 0.25 with a height of 200 gives a marker 50 high, from y 150 to 200.
                double height = Value * base.Graphics.GraphicsDevice.RenderHeight;
                rectangle.Y1 = base.Graphics.GraphicsDevice.RenderHeight - height;
                rectangle.Height = height;

                base.Graphics.GraphicsDevice.Draw(ref rectangle, visualColor);
            }

            base.Graphics.GraphicsDevice.EndRender();
        }

        /// <summary>
        /// Averages the absolute sample values and sets the rectangle's top to that fraction of the
        /// height above the bottom. Samples {0.5, -0.5, 0, 1} average 0.5, so with a height of 100
        /// the bar spans y 50 to 100. The average is not clamped, and an empty array divides 0 by
        /// 0, which gives NaN.
        /// </summary>
        private void CalculateAudioVolymeVisualizer(double[] audio, ref Vector4 rectangle)
        {
            double height = 0;

            for (int i = audio.Length - 1; i >= 0; i--)
            {
                if (audio[i] < 0)
                    height += -audio[i];
                else
                    height += audio[i];
            }
            height /= (double)(audio.Length);

            height *= base.Graphics.GraphicsDevice.RenderHeight;
            rectangle.Y1 = base.Graphics.GraphicsDevice.RenderHeight - height;
            rectangle.Y2 = base.Graphics.GraphicsDevice.RenderHeight;
        }

    }
}
