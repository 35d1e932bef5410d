/*
 * Keeps a registry of windows and album exporter viewers, and finds windows by the content
 * interface they implement. Each window is registered once. ShowWindow, GetWindow and
 * IsWindowsOpen then scan the registry for the first window whose content implements the requested
 * T, and either show it with an optional parameter, return it, or report whether it is open. These
 * public lookups run the ThreadCheck first, while CloseWindowIfOpen goes through the application's
 * Core.Windows instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RaltaTo.Core.Utils;
using ValraVo.WindowsManager.Windows;
using ValraVo.WindowsManager.Windows.Album;
namespace ValraVo.WindowsManager
{
    public class WindowManager
    {
        private IValraVoApplication mApplication;
        private List<IWindowBase> mWindows;
        private ThreadCheck mThreadCheck;
        private List<BaseExporterViewer> mAlbumPropreties;
        /// <summary>
        /// A read-only view over mAlbumPropreties, so viewers registered later show up in it
        /// without rebuilding the wrapper.
        /// </summary>
        public ReadOnlyCollection<BaseExporterViewer> AlbumPropertiesControls
        {
            get;
            private set;
        }
        public WindowManager(IValraVoApplication application)
        {
            mApplication = application;
            mThreadCheck = new ThreadCheck();
            mWindows = new List<IWindowBase>();
            mAlbumPropreties = new List<BaseExporterViewer>();
            AlbumPropertiesControls = new ReadOnlyCollection<BaseExporterViewer>(mAlbumPropreties);
        }
        public void RegisterWindow(IWindowBase window)
        {
            if (window == null) throw new ArgumentNullException("window");
            // Duplicates are found with List.Contains, so registering an equal window a second
            // time throws instead of adding it.
            if (mWindows.Contains(window)) throw new PrireNexHostException("Windows already registrated.");
            mWindows.Add(window);
        }
        /// <summary>
        /// True when this window was registered.
        /// </summary>
        public bool Exist(IWindowBase window)
        {
            return mWindows.Contains(window);
        }
        public void RegisterAlbumPropertiesControl(BaseExporterViewer albumPropertiesControl)
        {
            if (mAlbumPropreties.Contains(albumPropertiesControl)) throw new PrireNexHostException("Album properties already exist.");
            mAlbumPropreties.Add(albumPropertiesControl);
        }
        public T ShowWindow<T>()
            where T : IWindowContent
        {
            mThreadCheck.Check();
            return ShowWindow<T>(null);
        }
        public T ShowWindow<T>(object parameter)
            where T : IWindowContent
        {
            mThreadCheck.Check();
            var window = _GetWindow<T>();
            window.Show(parameter);
            // The cast holds because _GetWindow only returns a window whose content implements T.
            return (T)window.Window;
        }
        public T GetWindow<T>(out IWindowBase actualWindow)
            where T : IWindowContent
        {
            mThreadCheck.Check();
            actualWindow = _GetWindow<T>();
            return (T)actualWindow.Window;
        }
        private IWindowBase _GetWindow<T>()
            where T : IWindowContent
        {
            foreach (var window in mWindows)
            {
                // Matching is by interface only. A content class that implements several requested
                // interfaces satisfies each of them, and the first registered match wins. A T that
                // is a class rather than an interface never appears in GetInterfaces, so it never
                // matches.
                if (window.Window.GetType().GetInterfaces().Contains(typeof(T)))
                {
                    return window;
                }
            }
            // A missing window is an error rather than a null result, so the window must be
            // registered before any lookup.
            throw new PrireNexHostException("Window of type '" + typeof(T).Name + "' is not registrated.");
        }
        public bool IsWindowsOpen<T>()
            where T : IWindowContent
        {
            mThreadCheck.Check();
            return _GetWindow<T>().IsOpen;
        }
        public void CloseWindowIfOpen<T>()
            where T : IWindowContent
        {
            IWindowBase w;
            // This lookup throws when no window for T is registered, and a registered window is
            // only closed if it is open.
            mApplication.Core.Windows.GetWindow<T>(out w);
            if (w.IsOpen)
                w.Close();
        }
    }
}
