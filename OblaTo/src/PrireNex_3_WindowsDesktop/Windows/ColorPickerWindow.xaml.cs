/*
 * Shows a color editor in a picker window and passes each color the editor reports to a callback,
 * converted to a SharpDepend color with unchanged A, R, G and B channels. OnShown clears any
 * earlier callback and stores the title suffix. SetColorChangedCallback must therefore follow each
 * show, because a color change with no callback set throws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace PrireNex_3_WindowsDesktop.Windows
{
    public partial class ColorPickerWindow : UserControl, IWindowColorPicker
    {
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;
        private string mTitle;
        private EventOnColorChanged mCallback;

        public ColorPickerWindow()
        {
            InitializeComponent();

            Editor.OnColorChanged += Editor_OnColorChanged;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            mWindow.Close();
        }

        public string Title
        {
            // Example: a parameter of "Background" gives the title "Color picker Background".
            get { return string.Format("{0} {1}", "Color picker", mTitle); }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
            mCallback = null;
            // A non-string parameter makes this cast throw, and null leaves the title with an
            // empty suffix.
            mTitle = (string)parameter;
        }

        public void SetColorChangedCallback(EventOnColorChanged callback)
        {
            mCallback = callback;
        }

        void Editor_OnColorChanged(System.Windows.Media.Color color)
        {
            if (mCallback == null)
                throw new System.Exception("Callback is null.");

            mCallback(new SharpDepend.Datatypes.Color(color.A, color.R, color.G, color.B));
        }
    }
}
