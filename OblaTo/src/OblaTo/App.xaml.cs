using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using MidiFormats;
using OblaTo.Classes;
using OblaTo.Controls.Preferences;
using OblaTo.SoundEngine;
using PrireNex_3_WindowsDesktop.Classes;
using PrireNex_3_WindowsDesktop.SoundEngine;
using PrireNex_3_WindowsDesktop.Windows;
using RaltaTo.Shared;
using SharpDepend;
using SharpDepend.WindowsDesktop.Renderer;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using ValraVo;
using ValraVo.DspPlugins;
using ValraVo.Misc;
using ValraVo.Preference;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace OblaTo
{
    /// <summary>
    /// The desktop program (the WPF twin of the mobile PrireNex_3.App): starts SharpDepend on WPF
    /// and the core with its audio and MIDI drivers, graphics devices, DSPs and preferences, then
    /// shows the main window and starts the core once it is loaded.
    /// </summary>
    public partial class App : Application, IValraVoApplication
    {
        private const string PREFERENCES_FILE = "Preferences.prefs";
        private const string PLUGINS_FOLDER = "Plugins";

        private RaltaToCore mCore;
        private PreferenceManager mPreferences;
        private MainWindow mHostWindow;
        private bool mStartupOnce;
        private Dictionary<BaseDspPluginInstance, DspHostWindow> mDspHostWindows = new Dictionary<BaseDspPluginInstance, DspHostWindow>();

        public RaltaToCore Core { get { return mCore; } }

        public IValraVoWindow HostWindow { get { return mHostWindow; } }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            SharpDepend.WPF.Manager.Init();
            Directory.CreateDirectory(GetNativePath(string.Empty));
            // The toolbar's oscilloscope and the colour pickers ask for the "Software" device by
            // name; it is also the device every display starts with.
            GraphicDevice software = new GraphicDevice(typeof(SoftwareRenderer), "Software");
            SharpDepend.Manager.GraphicsDisplayManager.AddDevice(software);
            SharpDepend.Manager.GraphicsDisplayManager.AddDevice(new GraphicDevice(typeof(OpenGLRenderer), "OpenGL"));
            SharpDepend.Manager.GraphicsDisplayManager.SetGraphicsDevice(software);

            BuiltInDspManager builtInDspManager = new BuiltInDspManager(this);
            builtInDspManager.OnHostWindowShow += BuiltInDspManager_OnHostWindowShow;

            mCore = new RaltaToCore(this, new DefaultTimeInfo());
            mCore.Initialize(this);

            // Plugin managers are added before RefreshDspList so their DSPs are listed.
            mCore.SoundEngine.DspPluginManager.AddPlugin(builtInDspManager);
            if (Directory.Exists(Path.Combine(Environment.CurrentDirectory, PLUGINS_FOLDER)))
            {
                foreach (BaseDspPluginManager plugin in PluginLoader.LoadPlugins<BaseDspPluginManager>(PLUGINS_FOLDER))
                    mCore.SoundEngine.DspPluginManager.AddPlugin(plugin);
            }
            mCore.SoundEngine.DspPluginManager.RefreshDspList();
            // As on the mobile start: MIDI file import and export, Ogg samples beside the core's
            // WAV and AIFF.
            mCore.AddExportFormat(new MidiExporterFormat());
            mCore.AddImportFormat(new MidiExporterImporterFormat());
            mCore.SoundEngine.AudioSampleManager.RegisterAudioSample(new NOggFileDescription());

            mCore.SoundEngine.AudioManager.AddPluginManager(new WasapiAdapter());
            mCore.SoundEngine.AudioManager.AddPluginManager(new DirectSoundAdapter());
            mCore.SoundEngine.AudioManager.AddPluginManager(new AsioNAudio());
            mCore.SoundEngine.MidiHandler.AddPluginManager(new MidiDeviceAdapter());

            mHostWindow = new MainWindow();
            MainWindow = mHostWindow;
            mHostWindow.Initialize(this);

            // The preferences apply themselves to the main window and this application's
            // resources, so they come after the window.
            mCore.PreferenceManager.AddPreference(new DockTheme(this));
            mCore.PreferenceManager.AddPreference(new StandardLabel(this));
            mCore.PreferenceManager.AddPreference(new ListBoxPreference(this));
            mCore.PreferenceManager.AddPreference(new TrackArea(this));
            mCore.PreferenceManager.AddPreference(new InstrumentRollPreference(this));
            mCore.PreferenceManager.AddPreference(new NotePreference(this));
            mCore.PreferenceManager.AddPreference(new ReferencePreference(this));
            mCore.PreferenceManager.AddPreference(new AudioOscilloscopePreference(this));
            mPreferences = mCore.PreferenceManager;
            if (SharpDepend.Manager.FileManager.PathExist(GetNativePath(PREFERENCES_FILE), false))
                mPreferences.Load();

            mHostWindow.Loaded += HostWindow_Loaded;
            mHostWindow.Show();
        }

        private void HostWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again when the window is re-attached; Startup must run only once.
            if (!mStartupOnce)
            {
                mStartupOnce = true;
                mCore.Startup();
            }
        }

        /// <summary>
        /// The preferences are written back when the program ends (the core may be released by
        /// then); the preference manager makes the file anew.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (mPreferences != null)
                mPreferences.Save();
            base.OnExit(e);
        }

        /// <summary>
        /// One host window for each plugin instance, made on its first showing and kept.
        /// </summary>
        private BaseDspPluginInstanceHostWindow BuiltInDspManager_OnHostWindowShow(BaseDspPluginInstance dspPluginInstance)
        {
            DspHostWindow window;
            if (!mDspHostWindows.TryGetValue(dspPluginInstance, out window))
            {
                window = new DspHostWindow(this, dspPluginInstance);
                mDspHostWindows.Add(dspPluginInstance, window);
            }
            return window;
        }

        public TApp GetNativeApplication<TApp>()
        {
            return (TApp)(object)this;
        }

        public double GetDPIScale()
        {
            PresentationSource source = mHostWindow != null ? PresentationSource.FromVisual(mHostWindow) : null;
            return source != null ? source.CompositionTarget.TransformToDevice.M11 : 1.0;
        }

        /// <summary>
        /// The program's own data (settings, languages, the temporary album) are kept per user in
        /// the local application data, where the program may write.
        /// </summary>
        public string GetNativePath(string relativePath)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GetProductName(), relativePath);
        }

        /// <summary>
        /// The user's files go to Documents\OblaTo.
        /// </summary>
        public string GetNativeDocumentPath(string relativePath)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), GetProductName(), relativePath);
        }

        public Version GetVersion()
        {
            return typeof(App).Assembly.GetName().Version;
        }

        public string GetProductName()
        {
            return "OblaTo";
        }

        public void Release()
        {
            mCore = null;
        }

        public void LoadNessesaryComponents(out Func<IWebClient> createWebClient, out Func<string, string, IOnedriveControl> createControlFunction, out IControlFactory controlFactory)
        {
            createWebClient = () => new OriginalWebClient();
            createControlFunction = (clientId, clientSecret) => new OnedriveControl(clientId, clientSecret);
            controlFactory = new ControlFactory();
        }

        /// <summary>
        /// Shows a built-in DSP's editor in a ZS3HostWindow, made on the first Show.
        /// </summary>
        private class DspHostWindow : BaseDspPluginInstanceHostWindow
        {
            private readonly IValraVoApplication mApplication;
            private ZS3HostWindow mWindow;

            public DspHostWindow(IValraVoApplication application, BaseDspPluginInstance dspPluginInstance)
                : base(dspPluginInstance)
            {
                mApplication = application;
            }

            public override event EventHandler OnClosed;

            public override void Show()
            {
                if (mWindow == null)
                {
                    mWindow = new ZS3HostWindow(mApplication, DspPluginInstance);
                    mWindow.Closed += () => OnClosed?.Invoke(this, EventArgs.Empty);
                }
                mWindow.Show();
            }

            public override void Close()
            {
                if (mWindow != null)
                    mWindow.Close();
            }

            protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
            {
            }
        }
    }
}
