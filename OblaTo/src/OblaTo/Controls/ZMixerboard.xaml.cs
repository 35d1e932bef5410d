/*
 * A mixer page that hosts a graphics display and becomes the host application's mixerboard
 * interface once Initialize runs. Its add button asks the controller to create a mixer channel
 * named from the text box.
 */
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.AudioContent;
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace OblaTo.Controls {
    /// <summary>
    /// ZMixerboard.xaml の相互作用ロジック
    /// </summary>
    public partial class ZMixerboard : UserControl, IMixerboardInterface, IGraphicsHostInterface, IPage {
        IValraVoApplication mApplication;
        public string Image { get { return "Images/Icons/menu_mixer.png"; } }

        public ZMixerboard() {
            InitializeComponent();
            Name = "Mixerboard";

            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            // The display is cast to a UI element so it can be placed in the placeholder; a
            // display that is not one throws here.
            RendererPlaceholder.Children.Add((UIElement)this.CurrentGraphicsHost);
        }

        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }

        /// <summary>
        /// IMixerboardInterface
        /// </summary>
        public void Initialize(IValraVoApplication application) {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.MixerboardInterface = this;
        }

        public void OnFocus() {
        }

        public void OnUnfocus() {
        }

        public void OnMixerChannelUpdated(MixerChannel mixerChannel) {
        }

        private void AddChannel_Click(object sender, RoutedEventArgs e) {
            // Uses the application stored by Initialize, so a click before Initialize throws a
            // null reference.
            mApplication.Core.ZSController.CreateMixerChannel(NewChannelName.Text);
        }
    }
}
