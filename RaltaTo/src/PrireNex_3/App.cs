/*
 * Hosts the mobile application: the constructor wires back-button and navigation events,
 * Initialize builds the RaltaToCore and registers the built-in DSP plugins and audio drivers, and
 * RunApplication pushes the main page into a NavigationPage whose first appearance starts the
 * core. Navigation push and pop events keep a page counter, which toggles the toolbar's
 * save-oscillator button and raises the static first/last window events. They also keep a list of
 * ZWindow pages, and only the top page in that list is told it is shown. A back press on the main
 * page steps a small counter through a confirm dialog before the core is disposed and exit is
 * requested. AppStart performs the required call order: construct, Initialize, load platform
 * plugins, then RunApplication.
 */
using Xamarin.Forms;
using ValraVo;
using ValraVo.DspPlugins;
using ValraVo.TrackArea;
using System;
using RaltaTo.Core;
using System.Collections.Generic;
using SoundEngine3.AudioIO;
using SoundEngine3.DspPlugins;
using RaltaTo.Classes;
using PrireNex_3.Adapters;
using RaltaTo.Windows;
using RaltaTo.Wrappers;
using ValraVo.WindowsManager;
using RaltaTo.Wrappers.Elements;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.Misc;
using RaltaTo.Shared;

namespace PrireNex_3
{
    public class App : Xamarin.Forms.Application, IValraVoApplication
    {
        public IPlatformWrapper PlatformWrapper
        {
            get;
            private set;
        }

        public NavigationPage Navigator
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised from ZMixerboard_Pushed when m_openedWindowsStack is 1 before the push;
        /// OnLastWindowHide is raised from the pop handler when the count falls back to 1.
        /// </summary>
        public static event Action OnFirstWindowShow;
        public static event Action OnLastWindowHide;

        /// <summary>
        /// ZWindow pages on the navigation stack whose WindowsBase is registered in Core.Windows,
        /// in push order; the last entry is the one treated as visible.
        /// </summary>
        private List<ZWindow> m_shownWindowsStack = new List<ZWindow>();

        public static App Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Instance is set and the navigation handlers are subscribed before any page exists, so
        /// the push made later in RunApplication reaches them.
        /// </summary>
        public App(IPlatformWrapper platformWrapper, IList<BaseAudioDriver> audioAdapter, Version version)
        {
            Instance = this;
            mVersion = version;
            this.PlatformWrapper = platformWrapper;
            this.PlatformWrapper.OnBackPressedInMainPage += PlatformWrapper_OnBackPressedInMainPage;
            this.mAudioAdapter = audioAdapter;
            this.Navigator = new NavigationPage();
            this.Navigator.BackgroundColor = Color.Black;
            this.Navigator.BarBackgroundColor = Color.Black;
            this.mDefaultDspHostWindows = new Dictionary<BaseDspPluginInstance, DefaultDspWindow>();
            this.Navigator.Pushed += ZMixerboard_Pushed;
            this.Navigator.Popped += this.ZMixerboard_PoppedToRoot;
        }


        private void ZMixerboard_Pushed(object sender, NavigationEventArgs e)
        {
            // m_openedWindowsStack counts pushes minus pops, and a value of 1 means one page is
            // already counted. Example: the root push takes it from 0 to 1; the next push sees 1,
            // hides the button, fires OnFirstWindowShow, then takes it from 1 to 2.
            if (this.m_openedWindowsStack == 1)
            {
                // hide save oscillation button.
                ((MainPage)(this.HostWindow)).Toolbar.RenderSaveOscilator = false;
                App.OnFirstWindowShow?.Invoke();
            }
            this.m_openedWindowsStack++;

            ZWindow window = e.Page as ZWindow;

            // Only pages backed by a registered window are tracked; any other page still changes
            // the counter above.
            if (window != null && Core.Windows.Exist(window.WindowsBase))
            {
                this.m_shownWindowsStack.Add(window);

                // The previous top is told it is hidden before the new page is told it is shown.
                // Example: list [A], pushing B gives [A, B] and index 0, so A.Navigator_Popped
                // runs, then B.Navigator_Pushed.
                int indexToHide = this.m_shownWindowsStack.Count - 2;
                if (indexToHide >= 0)
                {
                    this.m_shownWindowsStack[indexToHide].Navigator_Popped();
                }

                window.Navigator_Pushed();
            }
        }

        private void ZMixerboard_PoppedToRoot(object sender, NavigationEventArgs e)
        {
            // The count is decremented before the check, so the button returns and
            // OnLastWindowHide fires when it falls from 2 to 1.
            this.m_openedWindowsStack--;
            if (this.m_openedWindowsStack == 1)
            {
                ((MainPage)(this.HostWindow)).Toolbar.RenderSaveOscilator = true;
                // shown save oscillation button.
                App.OnLastWindowHide?.Invoke();
            }

            ZWindow window = e.Page as ZWindow;
            if (window != null && Core.Windows.Exist(window.WindowsBase))
            {
                // After the popped window is removed, the new last entry is told it is shown again
                // before the popped one is told it is hidden; if the list is empty, only the
                // popped window is notified.
                this.m_shownWindowsStack.Remove(window);
                int indexReturnTo = this.m_shownWindowsStack.Count - 1;
                if (indexReturnTo >= 0)
                {
                    this.m_shownWindowsStack[indexReturnTo].Navigator_Pushed();
                }

                window.Navigator_Popped();
            }
        }

        public bool IsInMainPage
        {
            get
            {
                // True only when the navigation page's current page is the MainPage host created
                // in RunApplication.
                return this.Navigator != null && this.Navigator.CurrentPage == this.mHostWindow;
            }
        }

        /// <summary>
        /// Only one path returns true and lets the platform handle the back press. mWP8BugQuitFix
        /// goes from 0 to 1 when the prompt is shown. A value of 2, set by CloseDialog on WinPhone,
        /// becomes -1 and returns true; a later dialog callback that sees -1 then exits.
        /// </summary>
        private bool PlatformWrapper_OnBackPressedInMainPage()
        {
            if (this.Navigator.CurrentPage == this.mHostWindow)
            {
                // If the hamburger menu is open, this press only closes it; the quit prompt
                // appears only while the menu is closed.
                if (this.mHostWindow.IsHamburgerMenuOpen)
                {
                    this.mHostWindow.HideHamburgerMenu();
                }
                else
                {
                    if (this.mWP8BugQuitFix == 2)
                    {
                        this.mWP8BugQuitFix = -1;
                        return true;
                    }

                    this.mWP8BugQuitFix = (this.mWP8BugQuitFix + 1);

                    this.AskToQuit();
                }
            }

            return false;
        }

        private void AskToQuit()
        {

            SharpDepend.Manager.DialogManager.Show("Are you sure you want to exit PrireNex?", "Exit", SharpDepend.DialogButtons.ConfirmCancel, SharpDepend.DialogIcon.Question, this.CloseDialog);
        }

        /// <summary>
        /// The result depends on mWP8BugQuitFix: -1 exits whatever button was clicked; on WinPhone
        /// a value of 1 shows the prompt again and sets 2 without reading the button; otherwise Yes
        /// exits, and No or Cancel reset the counter to 0.
        /// </summary>
        private void CloseDialog(SharpDepend.DialogButtonResult clickedButton, object parameter)
        {
            if (this.mWP8BugQuitFix == -1)
            {
                // Disposal and exit are deferred through ZSController.InvokeLater; Dispose must
                // run before Release, because Release sets the core field to null.
                Core.ZSController.InvokeLater(() =>
                {
                    mWP8BugQuitFix = 0;
                    this.Core.Dispose();
                    this.Release();

                    PlatformWrapper.RequestExit();
                });
                return;
            }
            else
            {
                if (Device.OS == TargetPlatform.WinPhone && this.mWP8BugQuitFix == 1)
                {
                    this.AskToQuit();
                    this.mWP8BugQuitFix = 2;
                    return;
                }
            }

            switch (clickedButton)
            {
                case SharpDepend.DialogButtonResult.No:
                    this.mWP8BugQuitFix = 0;
                    break;
                case SharpDepend.DialogButtonResult.Yes:
                    Core.ZSController.InvokeLater(() =>
                    {
                        this.mWP8BugQuitFix = 0;
                        this.Core.Dispose();
                        this.Release();
                        PlatformWrapper.RequestExit();
                    });
                    // Reset at once as well, so the counter is already 0 before the deferred exit
                    // runs.
                    this.mWP8BugQuitFix = 0;

                    break;
                case SharpDepend.DialogButtonResult.Cancel:
                    this.mWP8BugQuitFix = 0;
                    break;
            }
        }

        public TApp GetNativeApplication<TApp>()
        {
            // Casting through object compiles for any TApp, but at run time it throws
            // InvalidCastException unless App is a TApp.
            return (TApp)(object)this;
        }

        /// <summary>
        /// Set in Initialize and cleared by Release, so Core returns null before Initialize and
        /// after Release.
        /// </summary>
        private RaltaToCore mPrireNexCore;

        public RaltaToCore Core
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get
            {
                return this.mPrireNexCore;
            }
        }

        private MainPage mHostWindow;

        public IValraVoWindow HostWindow
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get
            {
                return this.mHostWindow;
            }
        }

        public double GetDPIScale()
        {
            return this.PlatformWrapper.GetDPIScale();
        }

        private bool mIsReleased;
        private IList<BaseAudioDriver> mAudioAdapter;
        private Dictionary<BaseDspPluginInstance, DefaultDspWindow> mDefaultDspHostWindows;
        /// <summary>
        /// Guards Core.Startup so it runs only on the main page's first Appearing, not when the
        /// page is returned to later.
        /// </summary>
        private bool mStartupOnce;
        private Version mVersion;
        private int m_openedWindowsStack;
        /// <summary>
        /// Back-press quit state: 0 idle, 1 prompt shown, 2 prompt shown again on WinPhone, -1 exit
        /// requested.
        /// </summary>
        private int mWP8BugQuitFix;

        /// <summary>
        /// Must run before RunApplication, because it creates the core that MHostWindow_Appearing
        /// starts. The core is initialized before the built-in DSP manager is added and the DSP
        /// list is refreshed; a null driver list skips driver registration.
        /// </summary>
        public void Initialize()
        {
            SharpDepend.Manager.DialogManager = new DialogManager(this);

            TimeInfoAdapter timeInfoAdapter = new TimeInfoAdapter();
            BuiltInDspManager builtInDspManager = new BuiltInDspManager(this);
            builtInDspManager.OnHostWindowShow += this.builtInDspManager_OnHostWindowShow;

            this.mPrireNexCore = new RaltaToCore(this, timeInfoAdapter);
            this.mPrireNexCore.Initialize(this);

            this.mPrireNexCore.SoundEngine.DspPluginManager.AddPlugin(builtInDspManager);
            this.mPrireNexCore.SoundEngine.DspPluginManager.RefreshDspList();

            BaseAreaHandler.GlobalSettings.MobileOptimisedControls = true;

            if (this.mAudioAdapter != null)
            {
                foreach (var item in this.mAudioAdapter)
                {
                    this.mPrireNexCore.SoundEngine.AudioManager.AddPluginManager(item);
                }
            }

            this.InitializePreferences();
        }

        private BaseDspPluginInstanceHostWindow builtInDspManager_OnHostWindowShow(BaseDspPluginInstance dspPluginInstance)
        {
            // One window per plugin instance is cached and reused until it is closed; closing
            // removes its entry, so the next request for the same instance gets a new window.
            if (this.mDefaultDspHostWindows.ContainsKey(dspPluginInstance))
            {
                var pluginWindow = this.mDefaultDspHostWindows[dspPluginInstance];
                return pluginWindow;
            }

            DefaultDspWindow win = new DefaultDspWindow(this, dspPluginInstance);
            win.OnClosed += (sender, e) => this.mDefaultDspHostWindows.Remove(dspPluginInstance);
            this.mDefaultDspHostWindows.Add(dspPluginInstance, win);

            return win;
        }

        private void InitializePreferences()
        {
        }

        public void RunApplication()
        {
            // The host page is initialized, shown and pushed before the navigation page becomes
            // the application's MainPage.
            this.mHostWindow = new MainPage();
            this.mHostWindow.Appearing += this.MHostWindow_Appearing;
            DialogManager._NavigationPage = this.mHostWindow;
            this.mHostWindow.Initialize(this);
            this.mHostWindow.ShowWindow();
            Navigator.PushAsync(this.mHostWindow);
            MainPage = Navigator;
        }

        private void MHostWindow_Appearing(object sender, EventArgs e)
        {
            if (!this.mStartupOnce)
            {
                this.Core.Startup();
                this.mStartupOnce = true;
            }
        }

        /// <summary>
        /// Repeat calls do nothing. The first call only marks the app released and drops the core
        /// reference; disposing the core is left to the caller, as CloseDialog does it first.
        /// </summary>
        public void Release()
        {
            if (!this.mIsReleased)
            {
                this.mIsReleased = true;
                this.mPrireNexCore = null;
            }
        }

        public string GetProductName()
        {
            return "PrireNex 3 Mobile";
        }

        public Version GetVersion()
        {
            return this.mVersion;
        }

        public string GetNativePath(string relativePath)
        {
            return PlatformWrapper.GetNativePath(relativePath);
        }

        public string GetNativeDocumentPath(string relativePath)
        {
            return PlatformWrapper.GetNativeDocumentPath(relativePath);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Audio is stopped on sleep and restarted on resume on every platform except Windows
            // and WinPhone; Core? skips this while the core is null, such as after Release.
            if (Device.OS != TargetPlatform.Windows && Device.OS != TargetPlatform.WinPhone)
            {
                Core?.SoundEngine.AudioManager.Stop();
            }
        }

        protected override void OnResume()
        {
            if (Device.OS != TargetPlatform.Windows && Device.OS != TargetPlatform.WinPhone)
            {
                Core?.SoundEngine.AudioManager.Start();
            }
        }

        /// <summary>
        /// Hands out factory delegates, so each call to createWebClient or createControlFunction
        /// builds a new object, while controlFactory is a single instance.
        /// </summary>
        public void LoadNessesaryComponents(out Func<IWebClient> createWebClient, out Func<string, string, IOnedriveControl> createControlFunction, out IControlFactory controlFactory)
        {
            createWebClient = CreateWebClient;
            createControlFunction = CreateControlFunction;
            controlFactory = new ControlFactory();
        }

        private IWebClient CreateWebClient()
        {
            return new OriginalWebClient();
        }

        private IOnedriveControl CreateControlFunction(string clientId, string clientSecret)
        {
            return new OnedriveControl(clientId, clientSecret);
        }

        /// <summary>
        /// Fallback host window for built-in DSP plugin instances, created and cached by
        /// builtInDspManager_OnHostWindowShow.
        /// </summary>
        private class DefaultDspWindow : BaseDspPluginInstanceHostWindow
        {
            private IValraVoApplication mApplication;
            private BaseDspPluginInstance mDspPluginInstance;

            public DefaultDspWindow(IValraVoApplication application, BaseDspPluginInstance dspPluginInstance)
                : base(dspPluginInstance)
            {
                this.mApplication = application;

                this.mDspPluginInstance = dspPluginInstance;
            }

            private IZS3HostWindow mWindow;
            private IWindowBase mWindowBase;

            /// <summary>
            /// Asks Core.Windows for a host window, titles it with the plugin name and shows it for
            /// this instance; Close relies on Show having set mWindowBase.
            /// </summary>
            public override void Show()
            {
                this.mWindow = this.mApplication.Core.Windows.GetWindow<IZS3HostWindow>(out this.mWindowBase);
                ((this.mWindow) as RaltaTo.Windows.ZS3HostWindow).Title = this.mDspPluginInstance.Name;
                this.mWindowBase.Show(this.mDspPluginInstance);
            }

            public override event EventHandler OnClosed;

            public override void Close()
            {
                // References are dropped before OnClosed fires, so the handler that removes the
                // cache entry runs after the window is already emptied.
                this.mWindowBase.Close();
                this.mWindowBase = null;
                this.mWindow = null;
                this.mDspPluginInstance = null;

                // Invoke is called without a null check; the handler added when the window is
                // created keeps OnClosed subscribed.
                OnClosed.Invoke(this, EventArgs.Empty);
            }

            protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
            {

            }
        }
    }

    /// <summary>
    /// Performs startup in the order App depends on: MobileScreenSupport is set before the app is
    /// built, Initialize creates the core before platform plugins are loaded against it, and
    /// RunApplication runs last; the app is kept in a static field.
    /// </summary>
    public static class AppStart
    {
        private static App mApp;

        public static App GetMainPage(IPlatformWrapper platformWrapper, IList<BaseAudioDriver> audioAdapters, Version version)
        {
            BaseDspUIPluginAdapter.MobileScreenSupport = true;

            mApp = new App(platformWrapper, audioAdapters, version);
            mApp.Initialize();

            platformWrapper.LoadPlugins(mApp);

            mApp.RunApplication();

            return mApp;
        }
    }

}
