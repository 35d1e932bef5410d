/*
 * Wraps the video preview display declared in XAML as a WPF control. It prepares that display
 * through the graphics display manager. When initialized, it registers itself with the host
 * application so the video previewer can be reached through VideoPreviewerTarget.
 */
using SharpDepend;
using static SharpDepend.Manager;
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZVideoPreviewer.xaml
    /// </summary>
    public partial class ZVideoPreviewer : UserControl, IVideoPreviewer
    {
        /// <summary>
        /// Exposes the same display element that the constructor prepares.
        /// </summary>
        public IGraphicsDisplay VideoPreviewerTarget { get { return RenderTarget; } }

        public string Image
        {
            get
            {
                return null;
            }
        }

        public ZVideoPreviewer()
        {
            InitializeComponent();
            Name = "VideoPreviewer";
            // The display declared in XAML gets its device like the ones the manager creates.
            GraphicsDisplayManager.SetupDisplay(RenderTarget);
        }
        public void Initialize(IValraVoApplication application)
        {
            application.Core.ZSController.HostApplication.VideoPreviewer = this;
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }
    }
}
