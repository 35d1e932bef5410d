/*
 * Hosts the album properties view inside a window and hands its work to an
 * AlbumPropertiesContainerWindow controller, which is created on first use from the stored
 * application and this viewer. Initialize must run before Controller is first read, or the
 * controller is built with a null application. OnShown forwards its parameter to the controller.
 * The controller supplies the viewers to display. OK closes the host window, and the window's
 * closing event then closes the controller.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using ValraVo.WindowsManager.Windows.Album;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaction logic for ZAlbumPropertiesContainer.xaml
    /// </summary>
    public partial class ZAlbumPropertiesContainer : IAlbumPropertiesContainerWindow, IViewer<AlbumPropertiesContainerWindow>
    {
        IValraVoApplication mApplication;
        Song mSelectedSong;
        AlbumPropertiesContainerWindow mComponent;
        IWindowBase mWindow;

        public ZAlbumPropertiesContainer()
        {
            InitializeComponent();
        }
        #region IWindowContent

        public string Title
        {
            get { return "Album properties"; }
        }


        public AlbumPropertiesContainerWindow Controller
        {
            get
            {
                // The controller is built once and reused, so the application it receives is
                // whatever mApplication held at that first access.
                if (mComponent == null)
                    mComponent = new AlbumPropertiesContainerWindow(mApplication, this);
                return mComponent;
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            // Any close that raises OnClosing, including the one from OK_Click, reaches
            // Controller.Close through ClosingWindow.
            mWindow.OnClosing += ClosingWindow;
        }

        #endregion

        #region IIAlbumPropertiesContainerWindow

        public void OnShown(object parameter)
        {
            // The cast throws InvalidCastException if the parameter is not an AlbumSolutionFile,
            // while a null parameter passes through as null.
            Controller.OnShown((AlbumSolutionFile)parameter);
        }

        public void OnSetAlbumPropertiesTypes(IEnumerable<BaseExporterViewer> albumPropertiesList)
        {
            // Only the first viewer is shown, and First throws InvalidOperationException if the
            // list is empty.
            AlbumPropertiesContainer.Content = albumPropertiesList.First();
        }

        public void OnSelectedSong(Song song)
        {
            mSelectedSong = song;
        }

        #endregion

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mWindow.Close();
        }

        private void ClosingWindow()
        {
            Controller.Close();
        }
    }
}
