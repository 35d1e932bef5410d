/*
 * Hosts a volume visualizer inside a Xamarin.Forms view. Initialize creates the visualizer, relays
 * its volume changes through this control's event, and shows its Graphics as Content. Every
 * property forwards to the visualizer, so each one throws NullReferenceException if used before
 * Initialize.
 */
using RaltaTo.Classes;
using ValraVo;
using ValraVo.Graphics;
using ValraVo.Graphics.GUI;
using Xamarin.Forms;
using System;

namespace RaltaTo.Controls.Sub
{
    public class AudioVolyme : ContentView
    {
        public AudioVolymeVisualizer<AudioVolyme> Visualizer { get; private set; }
        /// <summary>
        /// These properties keep no copy of their values; reads and writes go straight to the
        /// visualizer.
        /// </summary>
        public bool RenderEnable
        {
            get
            {
                return Visualizer.RenderEnable;
            }
            set
            {
                Visualizer.RenderEnable = value;
            }
        }

        public double[] AudioLeft
        {
            get
            {
                return Visualizer.AudioLeft;
            }
            set
            {
                Visualizer.AudioLeft = value;
            }
        }

        public double[] AudioRight
        {
            get
            {
                return Visualizer.AudioRight;
            }
            set
            {
                Visualizer.AudioRight = value;
            }
        }

        public event Action<double> OnVolymeChanged;

        public void RenderFrame()
        {
        }

        public void Initialize(IValraVoApplication application)
        {
            Visualizer = new AudioVolymeVisualizer<AudioVolyme>(application, this);
            Visualizer.OnVolymeChanged += volyme =>
            {
                // When there is no subscriber, the volume change is ignored instead of raising on
                // a null delegate.
                if (OnVolymeChanged != null)
                    OnVolymeChanged(volyme);
            };

            // The cast throws InvalidCastException unless Graphics is a Xamarin.Forms View.
            this.Content = (View)Visualizer.Graphics;
        }
    }
}
