/*
 * Hosts a real RaltaToCore inside a test. The constructor installs the platform managers under
 * Manager (disk files, a hand-ticked GUI timer, scripted dialogs, headless displays and no
 * keyboard), then starts the core and pumps the timer until it reports Loaded. The rig itself acts
 * as the application and the host window, mapping native and document paths into its own temporary
 * folder. Tests drive work on the test thread with Pump, Drain and Saving. Dispose tears down the
 * core, clears the languages and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RaltaTo.Core;
using RaltaTo.Core.Storage.FileSystemStorage;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Classes.Threading;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.DspPlugins;
using ValraVo.Misc;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.Tests.Gui;
using ValraVo.WindowsManager;

namespace ValraVo.Tests.Core
{
    /// <summary>
    /// A front end for the core as RaltaTo's App drives it (App.Initialize, RunApplication, Startup),
    /// on this machine's file system in a temporary folder, with a GUI timer the test ticks and
    /// views that do nothing.
    /// </summary>
    sealed class CoreRig : IValraVoApplication, IValraVoWindow, IDisposable
    {
        /// <summary>
        /// A new GUID for each rig keeps rigs' folders apart, and Dispose deletes the folder whole.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
        public readonly TestTimer Timer = new TestTimer();
        public readonly TestDialogs Dialogs = new TestDialogs();
        /// <summary>
        /// OnLoadingState appends states here in call order, and Start waits until Loaded appears.
        /// </summary>
        public readonly List<LoadingState> LoadingStates = new List<LoadingState>();

        public RaltaToCore Core { get; private set; }
        public IValraVoWindow HostWindow => this;
        public InterfaceController IC => Core.ZSController;

        /// <param name="windows">Windows found before the closed null ones (the first registered wins).</param>
        public CoreRig(params IWindowBase[] windows)
        {
            // Each rig assigns every Manager property before building its core, so it overwrites
            // whatever an earlier rig installed.
            Manager.ThreadManager = new ThreadManager();
            Manager.FileManager = new DiskFiles();
            Manager.GUITimerManager = Timer;
            Manager.DialogManager = Dialogs;
            Manager.KeyboardManager = new NoKeyboard();
            Manager.GraphicsDisplayManager = new HeadlessDisplays();
            Manager.SocketClientManager = new global::SharpDepend.Classes.Sockets.ClientManager();
            Manager.SocketServerManager = new global::SharpDepend.Classes.Sockets.ServerManager();
            Manager.AESSecurityManager = new global::SharpDepend.Classes.Security.AESManager();
            Manager.StopwatchManager = new OriginalStopwatch();
            try
            {
                Start(windows);
            }
            catch
            {
                // If start-up fails, the half-built core and the folder are disposed. A failure
                // during that cleanup is swallowed so the original exception is the one rethrown.
                try { Dispose(); } catch { }
                throw;
            }
        }

        void Start(IWindowBase[] windows)
        {

            Core = new RaltaToCore(this, new DefaultTimeInfo());
            Core.Initialize(this);
            // The built-in DSP plugins are added and the list refreshed before Startup loads any
            // song.
            Core.SoundEngine.DspPluginManager.AddPlugin(new BuiltInDspManager(this));
            Core.SoundEngine.DspPluginManager.RefreshDspList();
            // Every writable, interface-typed view property on the host application gets a
            // NullView proxy, so controller calls into views return defaults instead of failing on
            // null.
            foreach (PropertyInfo view in typeof(HostApplicationInterface).GetProperties())
            {
                if (view.CanWrite && view.PropertyType.IsInterface)
                    view.SetValue(IC.HostApplication, DispatchProxy.Create(view.PropertyType, typeof(NullView)));
            }
            // Windows passed in are registered before the closed proxies below.
            foreach (IWindowBase window in windows)
                Core.Windows.RegisterWindow(window);
            foreach (Type window in typeof(RaltaToCore).Assembly.GetTypes())
            {
                // Every non-generic interface deriving from IWindowContent in the core's assembly
                // gets a ClosedWindow wrapping a NullView proxy. Any such window the core looks up
                // therefore exists but reports itself closed.
                if (window.IsInterface && !window.IsGenericTypeDefinition && window != typeof(IWindowContent) && typeof(IWindowContent).IsAssignableFrom(window))
                    Core.Windows.RegisterWindow(new ClosedWindow((IWindowContent)DispatchProxy.Create(window, typeof(NullView))));
            }
            Core.Startup();
            // Start returns only after OnLoadingState has reported Loaded, and otherwise Pump
            // throws TimeoutException after 10 s.
            Pump(() => LoadingStates.Contains(LoadingState.Loaded));
        }

        /// <summary>Ticks the GUI timer on this, the context thread, until done or 10 s passed.</summary>
        public void Pump(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                // The condition is checked before each tick, and the timer fires once more after
                // it holds, so Pump(() => true) fires exactly once.
                if (DateTime.UtcNow > until) throw new TimeoutException();
                Timer.Fire();
                System.Threading.Thread.Sleep(5);
            }
            Timer.Fire();
        }

        /// <summary>Waits until the core's pool has run everything posted so far.</summary>
        public void Drain()
        {
            bool done = false;
            // The flag is set on the pool and read by Pump's loop on this thread.
            Core.Pool.AddPost(() => done = true);
            Pump(() => done);
        }

        /// <summary>Makes a new album with one song through the controller and waits for it.</summary>
        public void NewAlbum(string name)
        {
            IC.SaveNewAlbum(Path2("docs/Albums"), name);
            // Drain lets the pool finish creating the album before the test reads it.
            Drain();
        }

        /// <summary>Runs a job that saves the album over its file and waits for the question to overwrite it and the save its answer posts.</summary>
        public void Saving(Action job)
        {
            job();
            Drain();
            Drain();
        }

        /// <summary>
        /// Backslashes become forward slashes, so the same string results on any platform and
        /// compares equal in the tests' path asserts.
        /// </summary>
        public string Path2(string relative) => Path.Combine(Root, relative).Replace('\\', '/');

        /// <summary>
        /// The rig is returned as whatever native application type is requested. A type it does not
        /// implement throws InvalidCastException.
        /// </summary>
        public TApp GetNativeApplication<TApp>() => (TApp)(object)this;
        public double GetDPIScale() => 1;
        public string GetNativePath(string relativePath) => Path2("app/" + relativePath);
        public string GetNativeDocumentPath(string relativePath) => Path2("docs/" + relativePath);
        public Version GetVersion() => new Version(3, 0);
        public string GetProductName() => "ValraVo tests";
        /// <summary>
        /// Release drops the core reference, after which Dispose skips disposing it.
        /// </summary>
        public void Release() => Core = null;

        public void LoadNessesaryComponents(out Func<IWebClient> createWebClient, out Func<string, string, IOnedriveControl> createControlFunction, out IControlFactory controlFactory)
        {
            // No web client, cloud control or control factory is provided: both factories return
            // null.
            createWebClient = () => null;
            createControlFunction = (id, secret) => null;
            controlFactory = null;
        }

        public void ShowPage<T>() where T : IPage { }
        public T GetBaseDock<T>() => default(T);
        public void OnAddSavePluginMenuItem(FileSystemPluginBase fileSystem) { }
        public void OnLoadingState(LoadingState state, string what) => LoadingStates.Add(state);

        /// <summary>Lets the next rig start even when this core's disposal fails half way.</summary>
        public void Dispose()
        {
            try
            {
                // A core that is null or already disposed is not disposed again.
                if (Core != null && !Core.Disposed) Core.Dispose();
            }
            finally
            {
                // The finally block clears the languages and deletes the folder even when
                // disposing the core throws.
                ValraVo.Languages.Language.Clear();
                if (Directory.Exists(Root)) Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>Every view method does nothing; a view's display is one headless display.</summary>
    public class NullView : DispatchProxy
    {
        HeadlessDisplay mDisplay;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Type type = method.ReturnType;
            // One 256×128 headless display is created on first request and returned to every later
            // display request on the same proxy.
            if (type == typeof(IGraphicsDisplay)) return mDisplay ?? (mDisplay = new HeadlessDisplay(256, 128));
            if (type == typeof(string)) return "";
            // Other value types come back as their default, such as 0 or false. Void and reference
            // types return null.
            return type != typeof(void) && type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// A window that is never open: Show and Close do nothing, and OnClosing is never raised.
    /// </summary>
    sealed class ClosedWindow : IWindowBase
    {
        public ClosedWindow(IWindowContent window) => Window = window;
        public string Title { get; set; }
        public IWindowContent Window { get; }
        public bool IsOpen => false;
        public event Action OnClosing;
        public void Show(object parameter) { }
        public void Close() { }
    }

    public sealed class TestTimer : IGUITimerManager, IGuiTimer
    {
        bool mStarted;
        public TimeSpan Interval { get; set; }
        public event Action Tick;
        /// <summary>
        /// The manager hands out itself as every timer, so all Tick handlers share one object and
        /// Fire runs them all, but only between Start and Stop.
        /// </summary>
        public IGuiTimer CreateTimer(string timerName = null) => this;
        public void Start() => mStarted = true;
        public void Stop() => mStarted = false;
        public void Fire() { if (mStarted) Tick?.Invoke(); }
    }

    /// <summary>Answers every question with Answer, a save dialog with SaveAs and a name with InputAs (each cancelled when null), and keeps the messages shown.</summary>
    public sealed class TestDialogs : IDialogManager
    {
        /// <summary>
        /// Yes is the default answer to every question.
        /// </summary>
        public DialogButtonResult Answer = DialogButtonResult.Yes;
        public string SaveAs, InputAs;
        public readonly List<string> Shown = new List<string>();

        public override void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            // Shown is locked because messages can come from pool threads. The callback, when
            // present, gets Answer at once on the calling thread.
            lock (Shown) Shown.Add(message);
            result?.Invoke(Answer, parameter);
        }

        /// <summary>
        /// A null InputAs reports the input as cancelled, with null text.
        /// </summary>
        public override void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter) => result(InputAs != null, InputAs, parameter);
        /// <summary>
        /// Open-file requests are always cancelled.
        /// </summary>
        public override void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) => result(false, null, parameter);
        public override void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) => result(SaveAs != null, SaveAs, parameter);
        /// <summary>
        /// Open-folder requests are always cancelled as well.
        /// </summary>
        public override void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) => result(false, null, parameter);
    }

    sealed class HeadlessDisplays : IGraphicsDisplayManager
    {
        readonly GraphicDevice mSoftware = new GraphicDevice(typeof(BuiltInGraphicsHost), "Software");
        readonly GraphicDevice mSecond = new GraphicDevice(typeof(BuiltInGraphicsHost), "Second");
        public GraphicDevice CurrentUsingDevice => mSoftware;
        /// <summary>
        /// Two software device entries are listed, while every display created is a 64×64 headless
        /// one.
        /// </summary>
        public IEnumerable<GraphicDevice> AvailableDevices => new[] { mSoftware, mSecond };
        public IEnumerable<IGraphicsDisplay> GraphicsDisplaysInUse => new IGraphicsDisplay[0];
        public IGraphicsDisplay CreateGraphicsDisplay() => new HeadlessDisplay(64, 64);
        public IGraphicsDisplay CreateGraphicsDisplay(IGraphicsDevice graphicsDevice) => new HeadlessDisplay(64, 64);
        public IGraphicsDevice CreateDevice(GraphicDevice device) => new BuiltInGraphicsHost(64, 64);
        public void SetGraphicsDevice(GraphicDevice device) { }
        public void AddDevice(GraphicDevice device) { }
        public void SetupDisplay(IGraphicsDisplay display) { }
        public void AddMultitouch(IGraphicsDisplay display) { }
    }

    sealed class NoKeyboard : IKeyboardManager
    {
        public event KeyPressedEvent OnKeyPressed;
        public bool IsKeyDown(Key key) => false;
        /// <summary>
        /// The virtual keyboard returns the given text unchanged at once.
        /// </summary>
        public void ShowVirtualKeyboard(string title, string description, string text, Action<string> done) => done(text);
    }

    /// <summary>The platform file manager on System.IO.</summary>
    sealed class DiskFiles : IFileManagerManager
    {
        public bool PathExist(string path, bool directory = false) => directory ? Directory.Exists(path) : File.Exists(path);
        public void CreateFolder(string path) => Directory.CreateDirectory(path);
        public Stream CreateFile(string path) => File.Create(path);
        public Stream OpenFile(string path) => File.Open(path, FileMode.Open);
        public string[] ListFiles(string folderPath) => Directory.GetFiles(folderPath);
        public string[] ListFolders(string folderPath) => Directory.GetDirectories(folderPath);
        /// <summary>
        /// The stream is copied from its current position into a new file, replacing any existing
        /// file.
        /// </summary>
        public void CopyFile(Stream stream, string destinationPath) { using (var to = File.Create(destinationPath)) stream.CopyTo(to); }
        public void MoveFile(string sourcePath, string destinationPath) => File.Move(sourcePath, destinationPath);
        public void DeleteFile(string filePath) => File.Delete(filePath);
        public void DeleteFolder(string folderPath) => Directory.Delete(folderPath, true);
        /// <summary>
        /// The same single root, "/", is reported for every drive type.
        /// </summary>
        public string[] GetDrives(global::SharpDepend.DriveType driveType) => new[] { "/" };
    }
}
