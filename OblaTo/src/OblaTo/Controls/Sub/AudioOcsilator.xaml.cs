/*
 * A user control that hosts an AudioOsciloscopeVisualizer. Initialize creates the visualizer,
 * shows its graphics as this control's content and relays its pan changes through this control's
 * OnPanChanged event. AudioLeft and AudioRight read and write the visualizer's sample buffers
 * directly, so they need Initialize to have run.
 */
namespace OblaTo.Controls.Sub
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using RaltaTo.Core.DspHost;
    using RaltaTo.Core.Utils;
    using ValraVo;
    using ValraVo.Graphics;
    using ValraVo.Graphics.GUI;

    /// <summary>
    /// Interaction logic for AudioOcsilator.xaml
    /// </summary>
    public partial class AudioOcsilator : UserControl, IInternalEngineClass
    {
        public event Action<double> OnPanChanged;

        public AudioOsciloscopeVisualizer<UserControl> Osciloscope { get; private set; }

        /// <summary>
        /// Before Initialize, Osciloscope is null and this getter or setter throws
        /// NullReferenceException.
        /// </summary>
        public double[] AudioLeft
        {
            get
            {
                return this.Osciloscope.AudioLeft;
            }

            set
            {
                this.Osciloscope.AudioLeft = value;
            }
        }
        public double[] AudioRight
        {
            get
            {
                return this.Osciloscope.AudioRight;
            }

            set
            {
                this.Osciloscope.AudioRight = value;
            }
        }
        public double LineThickness { get; set; }
        public System.Windows.Media.Color LineColor { get; set; }
        public System.Windows.Media.Color MarkerColor { get; set; }

        /// <summary>
        /// The constructor does not call InitializeComponent, so the control's content is set only
        /// by Initialize.
        /// </summary>
        public AudioOcsilator()
        {
        }

        public void Initialize(ValraVo.IValraVoApplication application)
        {
            Osciloscope = new AudioOsciloscopeVisualizer<UserControl>(application, this);
            // The lambda reads OnPanChanged on each call, so subscribers can attach before or
            // after Initialize. The null check lets the visualizer raise its event even when
            // nobody listens here.
            Osciloscope.OnPanChanged += (pan) =>
            {
                if (OnPanChanged != null)
                    OnPanChanged(pan);
            };
            // Whatever content the control had is replaced by the visualizer's graphics.
            this.Content = this.Osciloscope.Graphics;
        }
    }
}
