/*
 * Initialize must run once, after construction and before the window loads, or the Loaded handler
 * that registers the tool windows never fires. It builds a three-group dock layout, wraps each
 * page in a ZBaseDock, and adds each one as a tab and as a View menu entry. It then initializes
 * every dock and shows the first. The menu handlers, GlobalKeyDown and the file-system menu
 * entries all reach the core through mApplication, so none of them works before Initialize.
 * OnClosing leaves the decision to quit to the core.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using OblaTo.Controls;
using OblaTo.Controls.AlbumProperties;
using OblaTo.Windows;
using PrireNex_3_WindowsDesktop.Classes;
using PrireNex_3_WindowsDesktop.Controls;
using PrireNex_3_WindowsDesktop.Windows;
using RaltaTo.Core;
using RaltaTo.Core.Storage.FileSystemStorage;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.DockablePanels;
using Xceed.Wpf.AvalonDock.Layout;

namespace OblaTo
{
    /// <summary>
    /// The desktop main window (the WPF twin of the mobile MainPage): the menu, the toolbar and a
    /// dock for each page; it registers every window content with the core.
    /// </summary>
    public partial class MainWindow : Window, IValraVoWindow
    {
        /// <summary>
        /// Set by Initialize. Every handler goes through it to the core's ZSController and
        /// UndoRedo.
        /// </summary>
        private IValraVoApplication mApplication;
        /// <summary>
        /// Docks are held in the order AddDock was called, so index 0 is the track area dock, and
        /// ShowPage and GetBaseDock find the earliest match.
        /// </summary>
        private readonly List<BaseDock> mDocks = new List<BaseDock>();
        /// <summary>
        /// Supplies the quick guide link, the update check and the update download.
        /// </summary>
        private WebServices mWebServices;

        public MainWindow()
        {
            InitializeComponent();
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mWebServices = new WebServices(application);
            Toolbar.Initialize(application);

            // Browsers on the left, the editors in the middle, the logs below them.
            LayoutAnchorablePaneGroup left = CreateGroup();
            LayoutAnchorablePaneGroup center = CreateGroup();
            LayoutAnchorablePaneGroup bottom = CreateGroup();
            // The center and bottom groups stack vertically in this panel, which sits to the right
            // of the left group in the horizontal root.
            LayoutPanel right = new LayoutPanel { Orientation = Orientation.Vertical };
            right.Children.Add(center);
            right.Children.Add(bottom);
            LayoutPanel root = new LayoutPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(left);
            root.Children.Add(right);
            // The layout must be assigned before the AddDock calls, which put tabs into the panes
            // of these groups.
            dockingManager.Layout = new LayoutRoot { RootPanel = root };

            // Each dock is created with a group and added to that same group. The order of these
            // calls sets both the tab order within each pane and the order of mDocks.
            AddDock(new ZBaseDock<ZTrackAreaOpenGL>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZInstrumentRoll>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZDrumPatternRoll>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZPatternOverview>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZMixerboard>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZScriptEditor>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZWebbrowser>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZVideoPreviewer>(application, this, dockingManager, center), center);
            AddDock(new ZBaseDock<ZPatterns>(application, this, dockingManager, left), left);
            AddDock(new ZBaseDock<ZTracks>(application, this, dockingManager, left), left);
            AddDock(new ZBaseDock<ZLibrary>(application, this, dockingManager, left), left);
            AddDock(new ZBaseDock<ZAlbumSolution>(application, this, dockingManager, left), left);
            AddDock(new ZBaseDock<ZLogger>(application, this, dockingManager, bottom), bottom);
            AddDock(new ZBaseDock<ZNetworking>(application, this, dockingManager, bottom), bottom);
            AddDock(new ZBaseDock<ZDspProfiler>(application, this, dockingManager, bottom), bottom);

            // Every dock is made before any is initialized, as a page may look up another.
            foreach (BaseDock dock in mDocks)
                dock.Initialize();
            // Brings the first dock added, the track area, to the front.
            mDocks[0].ShowDock();

            // A tool window's owner must have been shown, so the windows are made once this one
            // is loaded (before the core starts, which happens on Loaded too).
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is unhooked at once, so the windows are registered only once, even if
            // Loaded fires again.
            Loaded -= MainWindow_Loaded;
            RegisterWindows();
        }

        private static LayoutAnchorablePaneGroup CreateGroup()
        {
            // Each group holds exactly one pane, which AddDock reaches as Children[0]. The cast
            // there relies on it being a LayoutAnchorablePane.
            LayoutAnchorablePaneGroup group = new LayoutAnchorablePaneGroup();
            group.Children.Add(new LayoutAnchorablePane());
            return group;
        }

        /// <summary>
        /// The page becomes a tab of the group's pane and gets an entry in the View menu.
        /// </summary>
        private void AddDock<T>(ZBaseDock<T> dock, LayoutAnchorablePaneGroup group) where T : UserControl, IPage, new()
        {
            // The dock's Name serves as both the tab title and the ContentId; the tab shows the
            // dock's ZContent.
            LayoutAnchorable anchorable = new LayoutAnchorable { Title = dock.Name, ContentId = dock.Name, Content = dock.ZContent };
            ((LayoutAnchorablePane)group.Children[0]).Children.Add(anchorable);
            // The dock receives its anchorable here, before Initialize runs on any dock.
            dock.InitializeFromRuntime(anchorable);
            mDocks.Add(dock);

            MenuItem item = new MenuItem { Header = dock.Name };
            // The lambda captures this dock, so each View entry brings its own page forward.
            item.Click += (sender, e) => dock.ShowDock();
            ViewMenu.Items.Add(item);
        }

        private void RegisterWindows()
        {
            // Each BaseWindow builds its content and a tool window owned by the host window as
            // soon as it is constructed, which is why registration waits for Loaded.
            ValraVo.WindowsManager.WindowManager windows = mApplication.Core.Windows;
            windows.RegisterWindow(new BaseWindow<ZDspFinder>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZNetwork>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZRecordSourcesToFiles>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZProgramFinder>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZParameterFinder>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZSettings>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZWindowOpenOnedrive>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZWindowSaveOnedrive>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZUserFeedbacks>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZStoreBrowser>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZPatternEditWindow>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZTrackEditWindow>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZMixerChannelEditWindow>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZAlbumPropertiesContainer>(mApplication));
            windows.RegisterWindow(new BaseWindow<NewSolutionSong>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZScriptMetaProperties>(mApplication));
            windows.RegisterWindow(new BaseWindow<ColorPickerWindow>(mApplication));
            windows.RegisterWindow(new BaseWindow<ZAudioInput>(mApplication));
            // The album properties control is registered separately rather than wrapped in a
            // BaseWindow.
            windows.RegisterAlbumPropertiesControl(new ZAlbumProperties(mApplication));
        }

        /// <summary>
        /// Shortcuts of the whole window; the docks hand their pages' keys here too. Keys typed
        /// into a text field stay there.
        /// </summary>
        public void GlobalKeyDown(object sender, KeyEventArgs e)
        {
            // Keys a page already handled are skipped. So are keys typed into a TextBox or
            // RichTextBox, since both derive from TextBoxBase.
            if (e.Handled || e.OriginalSource is TextBoxBase)
                return;
            // The modifiers must be exactly Control, so Ctrl+Shift+S and similar combinations fall
            // through unhandled.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.S: mApplication.Core.ZSController.SaveAlbum(); break;
                    case Key.Z: mApplication.Core.UndoRedo.Undo(); break;
                    case Key.Y: mApplication.Core.UndoRedo.Redo(); break;
                    // Any other Ctrl key returns without marking the event handled, leaving it to
                    // other handlers.
                    default: return;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Space toggles playback from the core's current IsPlaying state.
                if (mApplication.Core.ZSController.IsPlaying)
                    mApplication.Core.ZSController.Pause();
                else
                    mApplication.Core.ZSController.Play();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The first dock whose page is a T comes to the front.
        /// </summary>
        public void ShowPage<T>() where T : IPage
        {
            foreach (BaseDock dock in mDocks)
            {
                // The is test also matches interfaces, so ShowPage can find a page by an interface
                // it implements. When no page matches, nothing happens.
                if (dock.Content is T)
                {
                    dock.ShowDock();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the dock's Content, that is the page itself, rather than the dock. When no page
        /// is a T it returns default(T), which is null for a reference type.
        /// </summary>
        public T GetBaseDock<T>()
        {
            foreach (BaseDock dock in mDocks)
            {
                if (dock.Content is T)
                    return (T)dock.Content;
            }
            return default(T);
        }

        /// <summary>
        /// Each file system gets an entry under Open, Save as, Import and Export.
        /// </summary>
        public void OnAddSavePluginMenuItem(FileSystemPluginBase fileSystem)
        {
            // The two loading entries use DisplayLoad and the two saving entries use DisplaySave.
            // Each passes this same file system to the core's dialog.
            AddFileSystemItem(OpenMenu, fileSystem.DisplayLoad, () => mApplication.Core.ZSController.ShowOpenAlbumDialog(fileSystem));
            AddFileSystemItem(SaveAsMenu, fileSystem.DisplaySave, () => mApplication.Core.ZSController.ShowSaveAlbumDialog(fileSystem));
            AddFileSystemItem(ImportMenu, fileSystem.DisplayLoad, () => mApplication.Core.ZSController.ShowImportDialog(fileSystem));
            AddFileSystemItem(ExportMenu, fileSystem.DisplaySave, () => mApplication.Core.ZSController.ShowExportDialog(fileSystem));
        }

        private static void AddFileSystemItem(MenuItem parent, object display, System.Action action)
        {
            // display is joined to text, so any object shows through its ToString with three dots
            // after it; a null shows as just the dots.
            MenuItem item = new MenuItem { Header = display + "..." };
            item.Click += (sender, e) => action();
            parent.Items.Add(item);
        }

        /// <summary>
        /// While loading or exporting the window takes no input and says what it does.
        /// </summary>
        public void OnLoadingState(LoadingState state, string what)
        {
            // Only Loading and Exporting count as busy. Every other state enables the panel and
            // collapses the text, though the text is still set to what.
            bool busy = state == LoadingState.Loading || state == LoadingState.Exporting;
            MainPanel.IsEnabled = !busy;
            LoadingText.Text = what;
            LoadingText.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        }

        private void NewAlbum_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowNewAlbumWindow(); }
        private void AddSong_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowAddNewSongWindow(); }
        private void Save_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.SaveAlbum(); }
        /// <summary>
        /// The Export album entry opens the album properties window for the core's current album.
        /// </summary>
        private void ExportAlbum_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowAlbumPropertiesWindow(mApplication.Core.CurrentAlbum); }
        private void Exit_Click(object sender, RoutedEventArgs e) { Close(); }
        private void Undo_Click(object sender, RoutedEventArgs e) { mApplication.Core.UndoRedo.Undo(); }
        private void Redo_Click(object sender, RoutedEventArgs e) { mApplication.Core.UndoRedo.Redo(); }
        private void AddSynthesizer_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowAddSyntheziser(); }
        private void BrowseLibrary_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowBrowseLibrary(); }
        private void Store_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowStoreBrowser(); }
        private void Network_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowNetworkWindow(); }
        private void CreateAnimation_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.CreateAnimationFromLastParameter(); }
        private void Settings_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.ShowSettings(); }
        /// <summary>
        /// A new preferences window is made on each click, and ShowDialog blocks until it closes.
        /// </summary>
        private void Preferences_Click(object sender, RoutedEventArgs e) { new ZPreference(mApplication).ShowDialog(); }
        private void Buy_Click(object sender, RoutedEventArgs e) { mApplication.Core.ZSController.BuyNow(); }

        /// <summary>
        /// The quick guide opens in the web browser page, as the account page does.
        /// </summary>
        private void QuickGuide_Click(object sender, RoutedEventArgs e)
        {
            // The web browser is pointed at the link first, then the page that implements
            // IWebbrowserInterface is brought to the front.
            mApplication.Core.ZSController.HostApplication.Webbrowser.Redirect(mWebServices.QuickGuideLink);
            ShowPage<IWebbrowserInterface>();
        }

        /// <summary>
        /// Asks the update service for a newer version; if there is one, the user may download it
        /// to the downloads folder while the toolbar shows the progress.
        /// </summary>
        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // When no newer version is reported, only an information box appears.
            if (!mWebServices.IsNewVersionAvailable)
            {
                SharpDepend.Manager.DialogManager.Show("No newer version is available.", "Check for updates", SharpDepend.DialogIcon.Information);
                return;
            }
            // The version string is kept for the question and for every progress message.
            string version = mWebServices.LatestAvailableVersion.ToString();
            SharpDepend.Manager.DialogManager.Show("Version " + version + " is available. Download it to " + mWebServices.DownloadPath + " now?", "Check for updates", SharpDepend.DialogButtons.YesNo, SharpDepend.DialogIcon.Question, (result, parameter) =>
            {
                // Only Yes starts the download. Each progress report replaces the toolbar message
                // with its percentage, for example "Downloading version ...: 40%".
                if (result == SharpDepend.DialogButtonResult.Yes)
                    mWebServices.DownloadLatestVersionNow((s, progress) => Toolbar.OnUserInfo("Downloading version " + version + ": " + progress.ProgressPercentage + "%", 1.0));
            });
        }

        /// <summary>
        /// Closing asks the core first (its quit dialog); the core lets go of itself when the user
        /// agrees, otherwise the window stays.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // With no application or no core, the window closes normally.
            if (mApplication != null && mApplication.Core != null)
            {
                mApplication.Core.ZSController.Quit();
                // Quit may show its dialog first. The close is cancelled as long as Core is still
                // set afterwards, so the window only closes here when Quit has cleared it.
                e.Cancel = mApplication.Core != null;
            }
            base.OnClosing(e);
        }
    }
}
