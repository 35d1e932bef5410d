/*
 * Shows album properties and export for an AlbumSolutionFile inside a BaseWindow. Initialize
 * creates an AlbumPropertiesContainerWindow with this object as its view. That controller calls
 * back into OnSetAlbumPropertiesTypes to choose the displayed content. OnShown hands the window
 * parameter on to the controller.
 */
namespace RaltaTo.Windows
{
    using global::ValraVo;
    using global::ValraVo.WindowsManager;
    using global::ValraVo.WindowsManager.Windows;
    using global::ValraVo.WindowsManager.Windows.Album;
    using Shared;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using RaltaTo.Core;
    using RaltaTo.Core.Album;
    using RaltaTo.Core.Utils;
    using RaltaTo.Classes.Primitives;

    class ZAlbumPropertiesAndExport : ContentView, IAlbumPropertiesContainerWindow, IWindowContent, IViewer<AlbumPropertiesContainerWindow>
    {
        IWindowBase mWindow;
        public AlbumPropertiesContainerWindow Controller
        {
            get;
            private set;
        }

        /// <summary>
        /// BaseWindow builds this through Activator.CreateInstance, which needs this public
        /// parameterless constructor.
        /// </summary>
        public ZAlbumPropertiesAndExport()
        {
        }

        public string Title
        {
            get
            {
                return "Standard";
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            this.Controller = new AlbumPropertiesContainerWindow(application, this);
            mWindow = window;
        }

        public void OnSelectedSong(Song song)
        {
        }

        /// <summary>
        /// Only the first exporter viewer is shown. An empty sequence throws from First, and an
        /// item that is not a View fails the cast.
        /// </summary>
        public void OnSetAlbumPropertiesTypes(IEnumerable<BaseExporterViewer> albumPropertiesList)
        {
            this.Content = (View)(object)albumPropertiesList.First();
        }

        /// <summary>
        /// The parameter must be an AlbumSolutionFile or null. Any other type throws
        /// InvalidCastException here.
        /// </summary>
        public void OnShown(object parameter)
        {
            Controller.OnShown((AlbumSolutionFile)parameter);
        }
    }
}
