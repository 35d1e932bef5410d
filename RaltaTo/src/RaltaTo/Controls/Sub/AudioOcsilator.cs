/*
 * Hosts an oscilloscope visualizer inside a Xamarin.Forms view. Initialize creates the visualizer,
 * forwards its pan events through this control's own event, and shows the visualizer's Graphics as
 * Content. Until Initialize runs, the forwarding properties have no visualizer to reach and throw
 * NullReferenceException.
 */
using RaltaTo.Classes;
using ValraVo;
using ValraVo.Graphics;
using ValraVo.Graphics.GUI;
using Xamarin.Forms;
using System;

namespace RaltaTo.Controls.Sub
{
    public class AudioOcsilator : ContentView
    {
        public AudioOsciloscopeVisualizer<AudioOcsilator> Osciloscope { get; private set; }
        /// <summary>
        /// RenderEnable and both audio buffers are pass-throughs to Osciloscope and hold no state
        /// of their own.
        /// </summary>
        public bool RenderEnable
        {
            get
            {
                return Osciloscope.RenderEnable;
            }
            set
            {
                Osciloscope.RenderEnable = value;
            }
        }

        public double[] AudioLeft
        {
            get
            {
                return Osciloscope.AudioLeft;
            }
            set
            {
                Osciloscope.AudioLeft = value;
            }
        }

        public double[] AudioRight
        {
            get
            {
                return Osciloscope.AudioRight;
            }
            set
            {
                Osciloscope.AudioRight = value;
            }
        }

        public event Action<double> OnPanChanged;

        public void RenderFrame()
        {
        }

        public void Initialize(IValraVoApplication application)
        {
            Osciloscope = new AudioOsciloscopeVisualizer<AudioOcsilator>(application, this);
            Osciloscope.OnPanChanged += pan =>
            {
                // The null check means a pan change is simply dropped when nobody has subscribed
                // to this control.
                if (OnPanChanged != null)
                    OnPanChanged(pan);
            };

            // Graphics must be a Xamarin.Forms View, or the cast throws InvalidCastException.
            Content = (View)Osciloscope.Graphics;
        }
    }
}
