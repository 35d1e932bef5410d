/*
 * Builds and runs the main screen: a top strip with a menu button and a scrollable row of page
 * buttons, a toolbar row, and a content area where one docked page is shown at a time under a
 * loading overlay, with a hamburger menu laid over everything. The constructor only builds the
 * layout; Initialize must then be called with the application, and it registers the docks,
 * populates them and registers the pop-up windows. Page switching runs from a button click through
 * Button_Clicked and RaisePageButton, which hide the old view and show the new one. Menu items
 * forward to the core controller and usually close the menu through a callback. OnLoadingState
 * disables input and shows the overlay while work runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using ValraVo;
using RaltaTo.Windows;
using RaltaTo.Core;
using RaltaTo.Classes.Primitives;
using ValraVo.DockablePanels;
using ValraVo.ApplicationInterface;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Classes;
using RaltaTo.Controls;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Core.Album;
using RaltaTo.Controls.AlbumExportContents.Standard;
using System.Runtime.CompilerServices;
using SharpDepend;

namespace PrireNex_3
{
    /// <summary>
    /// Main page that also acts as the application's window host, keeping docks keyed by their Name
    /// in dictionaries that the page buttons, ShowPage and GetBaseDock all look up.
    /// </summary>
    public class MainPage : ContentPage, IValraVoWindow
    {
        /// <summary>
        /// Side length of a square page button on platforms other than Android, where the smaller
        /// value below is used; RegistrateDock applies it to both width and height.
        /// </summary>
        private const double BUTTON_WIDTH_other = 53;
        private const double BUTTON_WIDTH_android = 45;

        private IValraVoApplication mApplication = null;

        /// <summary>
        /// Dock by Name; filled by RegistrateDock, so duplicate names make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, BaseDock> mAllDockableObjects;
        /// <summary>
        /// Page button per dock Name, under the same keys as mAllDockableObjects, so ShowPage can
        /// find a button even for a dock whose button was never put in the strip.
        /// </summary>
        private Dictionary<string, ZButton> mAllDockableButtons;

        /// <summary>
        /// The CurrentPage seen at the previous GUI update, used to detect a page change and send
        /// OnUnfocus to the old dock.
        /// </summary>
        private Page mLastPage;

        /// <summary>
        /// The dock content now visible in mPagesContainer, or null before the first page is
        /// chosen.
        /// </summary>
        private View mCurrentPage = null;

        /// <summary>
        /// Single-cell grid into which dock views are added the first time they are shown; they all
        /// overlap there and only the current one has IsVisible set.
        /// </summary>
        private Grid mPagesContainer = new Grid();

        /// <summary>
        /// Horizontal row of page buttons placed in the scroll view of the top strip.
        /// </summary>
        private StackLayout mPages;
        private ContentView mContent;
        /// <summary>
        /// Dock content view by dock Name, filled in RegistrateDock; RaisePageButton and
        /// OnLoadingState read it.
        /// </summary>
        private Dictionary<string, View> mPageDictionary;

        private ZToolbar mToolbar;

        private HamburgerMenu mMenu;

        private ProgressBar m_progress = null;
        private Label mLoadingText;

        private Label mNotifier;
        internal ZToolbar Toolbar
        {
            get { return mToolbar; }
        }

        public event Action<bool> OnHamburgerMenuVisibilityChanged;

        /// <summary>
        /// Layout is three rows: top strip, toolbar, and content that takes the rest; the loading
        /// overlay and the menu are put on top of these rows.
        /// </summary>
        public MainPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            mPageDictionary = new Dictionary<string, View>();

            Grid container = new Grid();
            // The top strip is taller on Windows (70 scaled units) than elsewhere (60), both
            // passed through XExt.XSize.
            if (Device.OS == TargetPlatform.Windows)
            {
                container.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(XExt.XSize(70))
                });
            }
            else
            {
                container.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(XExt.XSize(60))
                });
            }

            // Second row holds the toolbar.
            container.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(XExt.XSize(60))
                }
            );
            
            // Third row is a star row, so it takes all remaining height for the page content.
            container.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(100, GridUnitType.Star)
            });
            container.Padding = 0;

            // Called before the layout is finished because mMenu is placed in the grid at the end
            // of this constructor.
            InitHamburgerMenu();

            Grid horizontal0 = new Grid();
            horizontal0.BackgroundColor = GlobalColors.ZGlobalGridColor3;
            // Column 0 is a fixed width for the menu button; column 1 is a star column holding the
            // scrolling row of page buttons.
            horizontal0.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(XExt.XSize(65))
            });
            horizontal0.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(XExt.XSize(60f), GridUnitType.Star)
            });
            horizontal0.Padding = 0;

            container.Children.Add(horizontal0);

            ZButton menuButton = new ZButton();
            menuButton.BackgroundColor = GlobalColors.HamburgerButtonColor;
            menuButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/menu_menu.png");
            menuButton.Clicked += menuButton_Clicked;
            Grid.SetColumn(menuButton, 0);

            horizontal0.Children.Add(menuButton);

            // Page buttons scroll sideways when there are more than fit across the strip.
            ScrollView scrollView = new ScrollView();
            scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
            mPages = new StackLayout();
            mPages.Orientation = StackOrientation.Horizontal;
            scrollView.Content = mPages;
            scrollView.Orientation = ScrollOrientation.Horizontal;
            Grid.SetRow(scrollView, 0);
            Grid.SetColumn(scrollView, 1);
            horizontal0.Children.Add(scrollView);

            mToolbar = new ZToolbar();
            mToolbar.BackgroundColor = GlobalColors.ZGlobalGridColor2;
            Grid.SetRow(mToolbar, 1);

            container.Children.Add(mToolbar);

            container.Padding = 0;

            mNotifier = new Label();
            mNotifier.Text = string.Empty;
            mNotifier.FontSize = XExt.XSize(9);
            mNotifier.TextColor = Color.White;

            mContent = new ContentView();
            Grid.SetRow(mContent, 2);
            container.Children.Add(mContent);
            mContent.Content = mPagesContainer;

            // The overlay sits in the same row as the content and so covers it; its middle row is
            // a fixed 90 scaled units with star rows above and below, which centres the bar
            // vertically.
            Grid loadingScreenContainer = new Grid();

            loadingScreenContainer.RowDefinitions.Add(new RowDefinition()); // loadingscreentop
            loadingScreenContainer.RowDefinitions.Add(new RowDefinition
            {
                Height = XExt.XSize(90)
            }); // loadinscreen
            loadingScreenContainer.RowDefinitions.Add(new RowDefinition()); // loadingscreenbottom
            loadingScreenContainer.HorizontalOptions = LayoutOptions.FillAndExpand;

            m_progress = new ProgressBar();
            m_progress.BackgroundColor = GlobalColors.ZGlobalGridColor;
            m_progress.HeightRequest = XExt.XSize(40);

            if (Device.OS == TargetPlatform.WinPhone)
            {
                m_progress.VerticalOptions = new LayoutOptions(LayoutAlignment.Start, false);
            }
            // The progress bar and the loading text share the middle row, so the text is drawn
            // over the bar.
            Grid.SetRow(m_progress, 1);

            loadingScreenContainer.Children.Add(m_progress);

            mLoadingText = new Label();
            mLoadingText.VerticalOptions = LayoutOptions.FillAndExpand;
            mLoadingText.HorizontalOptions = LayoutOptions.FillAndExpand;
            mLoadingText.VerticalTextAlignment = TextAlignment.Center;
            mLoadingText.HorizontalTextAlignment = TextAlignment.Center;
            mLoadingText.TextColor = Color.White;
            mLoadingText.FontSize = XExt.XSize(40);
            Grid.SetRow(mLoadingText, 1);

            loadingScreenContainer.Children.Add(mLoadingText);

            Grid.SetRow(loadingScreenContainer, 2);
            container.Children.Add(loadingScreenContainer);

            // The menu spans all three rows and is added last, so it is drawn above the strip,
            // toolbar, content and overlay.
            Grid.SetRow(mMenu, 0);
            Grid.SetRowSpan(mMenu, 3);
            container.Children.Add(mMenu);

            Content = container;
        }

        /// <summary>
        /// The four HamburgerMenuLayout numbers are named on WinPhone (landscape left/right,
        /// portrait left/right) and given by position elsewhere, so the other platforms get 40/60
        /// landscape and 80/20 portrait.
        /// </summary>
        private void InitHamburgerMenu()
        {
            if (Device.OS == TargetPlatform.WinPhone)
            {
                mMenu = new HamburgerMenu(
                    new HamburgerMenuLayout(
                        landscapeLeftWidth: 80,
                        landscapeRightWidth: 20,
                        portrainLeftWidth: 95,
                        portrainRightWidth: 5));
            }
            else
            {
                mMenu = new HamburgerMenu(new HamburgerMenuLayout(40, 60, 80, 20));
            }

            mMenu.OnHamburgerMenuVisibilityChanged += MMenu_OnHamburgerMenuVisibilityChanged;

            // Items are given as slash-separated paths, with the File and Tools parents added
            // before their children; Open, Save as, Import and Export get no handler here, and
            // OnAddSavePluginMenuItem later adds entries under those same paths.
            mMenu.AddButton("File", "Images/MenuIcons/file.png");

            mMenu.AddButton("File/New album...", "Images/MenuIcons/file.png").Clicked += File_New_Album;
            mMenu.AddButton("File/Open", "Images/MenuIcons/open.png");
            mMenu.AddButton("File/Save", "Images/MenuIcons/save.png").Clicked += Save_Clicked;
            mMenu.AddButton("File/Save as", "Images/MenuIcons/save.png");
            mMenu.AddButton("File/Import", "Images/MenuIcons/download.png");
            mMenu.AddButton("File/Export", "Images/MenuIcons/upload.png");

            mMenu.AddButton("Tools", "Images/MenuIcons/tools.png");
            mMenu.AddButton("Tools/Create animation from last parameter", "Images/MenuIcons/icon_ham_create_animation.png").Clicked += MenuItem_CreateAnimationFromLastParameter_Click;
            mMenu.AddButton("Tools/Settings...", "Images/MenuIcons/tools.png").Clicked += Tools_settings_Clicked;
            mMenu.AddButton("Tools/Network...", "Images/MenuIcons/tools.png").Clicked += MenuItem_Network_Click;
            mMenu.AddButton("Export album...", "Images/MenuIcons/icon_ham_export_album.png").Clicked += ExportAlbum_Clicked;
        }

        /// <summary>
        /// The menu is closed only when the controller calls back, not as soon as the item is
        /// clicked.
        /// </summary>
        private void Save_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.SaveAlbum(() => { mMenu.Hide(); });
        }

        /// <summary>
        /// Unlike Save, this closes the menu right after asking the controller to show the album
        /// properties window.
        /// </summary>
        private void ExportAlbum_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowAlbumPropertiesWindow(mApplication.Core.CurrentAlbum);
            mMenu.Hide();
        }

        /// <summary>
        /// Forwards the menu's visibility change to this page's own event; the null check skips the
        /// call when nothing is subscribed.
        /// </summary>
        private void MMenu_OnHamburgerMenuVisibilityChanged(bool showed)
        {
            if (OnHamburgerMenuVisibilityChanged != null)
            {
                OnHamburgerMenuVisibilityChanged(showed);
            }
        }

        internal void HideHamburgerMenu()
        {
            mMenu.Hide();
        }

        /// <summary>
        /// Settings and Network leave the menu open.
        /// </summary>
        private void Tools_settings_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowSettings();
        }

        private void MenuItem_Preferences_Click(object sender, System.EventArgs e)
        {
        }

        private void MenuItem_CreateAnimationFromLastParameter_Click(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.CreateAnimationFromLastParameter();
            mMenu.Hide();
        }

        private void MenuItem_Network_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.ShowNetworkWindow();
        }

        private void File_New_Album(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.ShowNewAlbumWindow(() => { mMenu.Hide(); });
        }

        private void MenuItem_About_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The menu is built in the constructor through InitHamburgerMenu, so it is already set
        /// when this handler runs.
        /// </summary>
        private void menuButton_Clicked(object sender, System.EventArgs e)
        {
            if (mMenu == null)
            {
                throw new PrireNexHostException("SetHamburgerMenu(...) method must be called at initialization.");
            }

            mMenu.Show();
        }

        private void network_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.Windows.ShowWindow<IWindowNetwork>();
        }

        /// <summary>
        /// Back first closes an open menu and returns true to consume the press; only with the menu
        /// closed does the base behavior run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (mMenu.IsShown)
            {
                mMenu.Hide();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Only OK acts, by running the same back handling, which closes the menu if open or else
        /// falls to the base behavior.
        /// </summary>
        private void DialogResultCallback(DialogButtonResult clickedButton, object parameter)
        {
            if (clickedButton == DialogButtonResult.OK)
            {
                OnBackButtonPressed();
            }
        }

        /// <summary>
        /// The toolbar is initialized first and the dock dictionaries are created before any
        /// RegistrateDock call, which adds to them; docks are registered in the order their buttons
        /// should appear in the strip, and all are populated only after every one is registered.
        /// </summary>
        public void Initialize(IValraVoApplication application)
        {
            mToolbar.Initialize(application);

            mApplication = application;
            mApplication.Core.OnGUIUpdate += mApplication_OnGUIUpdate;

            mAllDockableObjects = new Dictionary<string, BaseDock>();
            mAllDockableButtons = new Dictionary<string, ZButton>();

            ZBaseDock<ZTrackArea> zts = new ZBaseDock<ZTrackArea>(mApplication, this);
            RegistrateDock(zts);

            ZBaseDock<ZInstrumentRoll> zir = new ZBaseDock<ZInstrumentRoll>(mApplication, this);
            RegistrateDock(zir);

            ZBaseDock<ZDrumPattern> zdm = new ZBaseDock<ZDrumPattern>(mApplication, this);
            RegistrateDock(zdm);

            ZBaseDock<ZPatterns> zp = new ZBaseDock<ZPatterns>(mApplication, this);
            RegistrateDock(zp);

            ZBaseDock<ZTracks> zt = new ZBaseDock<ZTracks>(mApplication, this);
            RegistrateDock(zt);

            ZBaseDock<ZMixerboard> zm = new ZBaseDock<ZMixerboard>(mApplication, this);
            RegistrateDock(zm);

            ZBaseDock<ZPatternOverview> zo = new ZBaseDock<ZPatternOverview>(mApplication, this);
            RegistrateDock(zo);

            ZBaseDock<ZLibrary> zl = new ZBaseDock<ZLibrary>(mApplication, this);
            RegistrateDock(zl);

            ZBaseDock<ZAlbumExplorer> zae = new ZBaseDock<ZAlbumExplorer>(mApplication, this);
            RegistrateDock(zae);

            // The web browser dock is only initialized: it is never registered, so it gets no
            // button, no page entry, and no PopulateDock call from the loop below.
            ZBaseDock<ZWebbrowser> zweb = new ZBaseDock<ZWebbrowser>(mApplication, this);
            zweb.Initialize();

            foreach (KeyValuePair<string, BaseDock> p in mAllDockableObjects)
            {
                PopulateDock(p.Value);
            }

            RegistrateWindows();
        }

        /// <summary>
        /// Runs on each core GUI update; when CurrentPage has changed it matches page Titles
        /// against dock Names, so a dock gets focus events only if its Name equals the Title, e.g.
        /// leaving page A for page B calls OnUnfocus on dock A and then OnFocus on dock B.
        /// </summary>
        private void mApplication_OnGUIUpdate()
        {
            if (CurrentPage != mLastPage)
            {
                if (mLastPage != null)
                {
                    foreach (KeyValuePair<string, BaseDock> p in mAllDockableObjects)
                    {
                        if (p.Key == mLastPage.Title)
                        {
                            p.Value.OnUnfocus();
                        }
                    }
                }

                foreach (KeyValuePair<string, BaseDock> p in mAllDockableObjects)
                {
                    if (p.Key == CurrentPage.Title)
                    {
                        p.Value.OnFocus();
                    }
                }
            }
            mLastPage = CurrentPage;
        }

        /// <summary>
        /// Each pop-up window type is wrapped in BaseWindow and handed to the core window manager,
        /// and the standard export content is registered as the album properties control.
        /// </summary>
        private void RegistrateWindows()
        {
            // Add in reversed order due to the user wants to can see the last window opened.
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZDspFinder>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZNetwork>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZRecordSourcesToFiles>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZS3HostWindow>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZProgramFinder>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZParameterFinder>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZSettings>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZAudioInput>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZOpenOnedrive>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZSaveOnedrive>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZUserFeedbacks>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZStoreBrowser>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZPatternEditMeta>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZTrackEditMeta>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZMixerChannelEditWindow>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZAlbumPropertiesAndExport>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZWindowNewAlbumSong>(mApplication));
            mApplication.Core.Windows.RegisterWindow(new BaseWindow<ZWindowEditAnimatedParameter>(mApplication));

            StandardExportContent sec = new StandardExportContent(mApplication);
            mApplication.Core.Windows.RegisterAlbumPropertiesControl(sec);
        }

        /// <summary>
        /// Schedules the welcome prompt once, three seconds later; returning false from the timer
        /// callback stops it from repeating.
        /// </summary>
        public async void ShowWindow()
        {
            Device.StartTimer(TimeSpan.FromSeconds(3), delegate
            {
                DemoWelcome();
                return false;
            });
        }

        /// <summary>
        /// Shown only when the controller reports that this is not the full version.
        /// </summary>
        private async void DemoWelcome()
        {
            if (mApplication.Core.ZSController.IsFullVersion == false)
            {
                // DisplayActionSheet takes the title, then the cancel text, then the destructive
                // text, then other buttons, and returns the text of the button chosen.
                string result = await DisplayActionSheet(
                    "Welcome to the trial of PrireNex!\nBuy this app to unlock more features\nand to support the next version",
                    "Not now",
                    "Buy now",
                    "Send feedbacks");

                // "Not now" or dismissing the sheet matches no case and does nothing.
                switch (result)
                {
                    case "Buy now":
                        {
                            mApplication.Core.ZSController.BuyNow();
                        }
                        break;

                    case "Send feedbacks":
                        {
                            Device.OpenUri(new Uri("mailto:feedback@support.example"));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Registrate a Dockable Object (Window) to be created on application initialization.
        /// The Horizontal Menu can be populated afterwards.
        /// </summary>
        /// <param name="dockableObject"></param>
        public void RegistrateDock(BaseDock dockableObject)
        {
            RegistrateDock(dockableObject, true);
        }
        /// <summary>
        /// The button shows the dock's Image if it has one, otherwise its Name, and its Tag holds
        /// the Name so Button_Clicked can find the page; with visible false the button is still
        /// stored and reachable through ShowPage but not shown in the strip.
        /// </summary>
        public void RegistrateDock(BaseDock dockableObject, bool visible)
        {
            mAllDockableObjects.Add(dockableObject.Name, dockableObject);

            ZButton p = new ZButton();
            mAllDockableButtons.Add(dockableObject.Name, p);

            if (dockableObject.Image != null)
            {
                p.Image = XamarinFormsHelper.ResourceImage(dockableObject.Image);
            }
            else
            {
                p.Text = dockableObject.Name;
            }

            double width = BUTTON_WIDTH_other;
            if (Device.OS == TargetPlatform.Android)
            {
                width = BUTTON_WIDTH_android;
            }

            p.SetXWidth(width);
            p.SetXHeight(width);

            p.Tag = dockableObject.Name;
            p.FontSize = XExt.XSize(24);
            p.Clicked += Button_Clicked;

            if (visible)
            {
                mPages.Children.Add(p);
            }

            // The dock's Content is expected to be a View; it starts hidden and only
            // RaisePageButton makes it visible.
            View docukectObject = (dockableObject.Content as View);
            docukectObject.IsVisible = false;
            mPageDictionary.Add(dockableObject.Name, docukectObject);

            docukectObject.IsVisible = false;
        }

        /// <summary>
        /// Clicking the button that is already highlighted does nothing, so the current page is not
        /// hidden and shown again; otherwise the highlight moves to the new button and its page is
        /// raised.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            ZButton clicked = sender as ZButton;
            if (clicked != mLastClickedButton)
            {
                if (mLastClickedButton != null)
                {
                    mLastClickedButton.Highlight = false;
                }
                clicked.Highlight = true;
                RaisePageButton(clicked.Tag as string);
                mLastClickedButton = clicked;
            }
        }

        /// <summary>
        /// Change to the registrated dock passed as parameter. It must have been registrated before
        /// the UI start.
        /// </summary>
        public void ShowPage<T>() where T : IPage
        {
            // The switch is deferred 100 ms and runs once; it simulates a click on the first dock
            // whose Content is a T, and does nothing if none matches.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), delegate
            {
                foreach (KeyValuePair<string, BaseDock> p in mAllDockableObjects)
                {
                    if (p.Value.Content is T)
                    {
                        Button_Clicked(mAllDockableButtons[p.Key], EventArgs.Empty);
                        return false;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// The button highlighted by the last page switch, or null before any page has been shown.
        /// </summary>
        private ZButton mLastClickedButton = null;

        /// <summary>
        /// Hides and unfocuses the current page, then shows the named one; a page view is added to
        /// mPagesContainer only the first time it is shown, so later switches just flip IsVisible.
        /// </summary>
        private void RaisePageButton(string pageName)
        {
            if (mCurrentPage != null)
            {
                mCurrentPage.IsVisible = false;

                (mCurrentPage as IPage).OnUnfocus();

                mCurrentPage = null;
            }

            // The name must be a registered dock Name; an unknown key makes the dictionary lookup
            // throw.
            View page = mPageDictionary[pageName];

            if (mPagesContainer.Children.Contains(page) == false)
            {
                mPagesContainer.Children.Add(page);
            }
            mCurrentPage = page;
            mCurrentPage.IsVisible = true;

            (page as IPage).OnFocus();
        }

        /// <summary>
        /// Must be called when the dockable windows are ready.
        /// </summary>
        /// <param name="dockableObject"></param>
        public void PopulateDock(BaseDock dockableObject)
        {
            // Only a registered dock can be populated; it is initialized before ShowDock is
            // called.
            if (mAllDockableObjects.ContainsKey(dockableObject.Name) == false)
            {
                throw new Exception("Can not populate a dockable window without registrate it.");
            }

            dockableObject.Initialize();

            dockableObject.ShowDock();
        }

        /// <summary>
        /// Returns the Content of a dock whose Content is a T, or default(T), which is null for
        /// reference types, when none matches.
        /// </summary>
        public T GetBaseDock<T>()
        {
            foreach (KeyValuePair<string, BaseDock> p in mAllDockableObjects)
            {
                if (p.Value.Content is T)
                {
                    return (T)p.Value.Content;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Adds four menu entries for one file system plugin, each tagged with the plugin so the
        /// shared click handlers know which one to use; Open and Import use its DisplayLoad text,
        /// Save as and Export its DisplaySave text.
        /// </summary>
        public void OnAddSavePluginMenuItem(FileSystemPluginBase fileSystem)
        {
            MenuButton b1 = mMenu.AddButton("File/Open/" + fileSystem.DisplayLoad + "...", "Images/MenuIcons/open.png");
            b1.Tag = fileSystem;
            b1.Clicked += ItemLoad_Click;

            MenuButton b = mMenu.AddButton("File/Save as/" + fileSystem.DisplaySave + "...", "Images/MenuIcons/save.png");
            b.Tag = fileSystem;
            b.Clicked += ItemSave_Click;

            MenuButton bx = mMenu.AddButton("File/Import/" + fileSystem.DisplayLoad + "...", "Images/MenuIcons/download.png");
            bx.Tag = fileSystem;
            bx.Clicked += ItemImport_Click;

            MenuButton bxx = mMenu.AddButton("File/Export/" + fileSystem.DisplaySave + "...", "Images/MenuIcons/upload.png");
            bxx.Tag = fileSystem;
            bxx.Clicked += ItemExport_Click;
        }

        /// <summary>
        /// The plugin comes back from the Tag set in OnAddSavePluginMenuItem, and the menu closes
        /// only when the controller calls back; the load, export and import handlers below work the
        /// same way.
        /// </summary>
        private void ItemSave_Click(object sender, EventArgs e)
        {
            MenuButton btn = sender as MenuButton;

            FileSystemPluginBase fileSystem = btn.Tag as FileSystemPluginBase;

            mApplication.Core.ZSController.ShowSaveAlbumDialog(
                fileSystem,
                () =>
                {
                    mMenu.Hide();
                });
        }

        private void ItemLoad_Click(object sender, EventArgs e)
        {
            MenuButton btn = sender as MenuButton;

            FileSystemPluginBase fileSystem = btn.Tag as FileSystemPluginBase;

            mApplication.Core.ZSController.ShowOpenAlbumDialog(
                fileSystem,
                () =>
                {
                    mMenu.Hide();
                });
        }

        private void ItemExport_Click(object sender, EventArgs e)
        {
            MenuButton btn = sender as MenuButton;

            FileSystemPluginBase fileSystem = btn.Tag as FileSystemPluginBase;

            mApplication.Core.ZSController.ShowExportDialog(
                fileSystem,
                () =>
                {
                    mMenu.Hide();
                });
        }

        private void ItemImport_Click(object sender, EventArgs e)
        {
            MenuButton btn = sender as MenuButton;

            FileSystemPluginBase fileSystem = btn.Tag as FileSystemPluginBase;

            mApplication.Core.ZSController.ShowImportDialog(
                fileSystem,
                () =>
                {
                    mMenu.Hide();
                });
        }

        public void OnLoadingState(LoadingState state, string what)
        {
            // While loading or exporting, every page, the toolbar and the whole page are disabled,
            // and the overlay is shown. Ready reverses this. Any other state throws.
            if (state == LoadingState.Loading || state == LoadingState.Exporting)
            {
                foreach (KeyValuePair<string, View> page in mPageDictionary)
                {
                    page.Value.IsEnabled = false;
                }
                Toolbar.IsEnabled = false;
                IsEnabled = false;

                // The overlay controls sit in the content row above the pages, so showing them
                // covers the disabled pages.
                mLoadingText.IsVisible = true;
                m_progress.IsVisible = true;
            }
            else if (state == LoadingState.Ready)
            {
                foreach (KeyValuePair<string, View> page in mPageDictionary)
                {
                    page.Value.IsEnabled = true;
                }
                Toolbar.IsEnabled = true;
                IsEnabled = true;

                mLoadingText.IsVisible = false;
                m_progress.IsVisible = false;
            }
            else
            {
                throw new NotImplementedException(state.ToString());
            }

            // The loading text is updated in both the loading and the ready state.
            mLoadingText.Text = what;
        }

        #region IValraVoWindow Members

        /// <summary>
        /// Set from outside this class; mApplication_OnGUIUpdate compares it with mLastPage and
        /// uses its Title to find the dock to focus.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// Reports the menu's own shown state, the same flag that OnBackButtonPressed checks.
        /// </summary>
        public bool IsHamburgerMenuOpen
        {
            get { return mMenu.IsShown; }
        }

        #endregion IValraVoWindow Members
    }
}
