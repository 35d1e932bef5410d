using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.OS;
using PrireNex_3;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Classes.Security;
using SharpDepend.Classes.Sockets;
using SharpDepend.Classes.Threading;
using ValraVo.Tests.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace ValraVo.Tests.Mobile
{
    /// <summary>
    /// The mobile app's host as Raltato.Droid's MainActivity is, without its Android drivers: registers the
    /// platform services, brings Xamarin.Forms up, builds the App with AppStart.GetMainPage and
    /// loads it; the main Looper runs the UI (Pump), the GUI timer ticks on it. The welcome's
    /// action sheet is answered "Not now" and kept in Welcome. Test doubles of CoreRig stand for
    /// the platform's timer, files and keyboard; the displays and touch are the Android platform's
    /// (SharpDepend.Android, Raltato.Droid), which Xamarin.Forms' Android platform renders.
    /// </summary>
    sealed class MobileHost : FormsApplicationActivity, IPlatformWrapper, IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mobile-" + Guid.NewGuid().ToString("N"));
        public readonly TestTimer Timer = new TestTimer();
        public ActionSheetArguments Welcome;
        public App App { get; private set; }
        public MainPage Main => (MainPage)App.Navigator.RootPage;
        public Page Top => App.Navigator.Navigation.NavigationStack.Last();
        readonly SynchronizationContext mTestContext = SynchronizationContext.Current;
        // Raltato.Droid's touch keeps its first instance (the one reading the touches) for the process: it goes with this app.
        static readonly FieldInfo sFirstTouch = typeof(Raltato.Droid.Wrappers.MultiTouchManager.MultiTouch).GetField("sFirstInstance", BindingFlags.NonPublic | BindingFlags.Static);
        readonly object mFirstTouch = sFirstTouch.GetValue(null);

        public MobileHost()
        {
            Looper.PrepareMainLooper();
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) =>
            {
                // Apps of earlier tests (the Android rig's) may still show theirs on the main Looper.
                if (page != Main)
                    return;
                Welcome = sheet;
                sheet.SetResult("Not now");
            });
            try
            {
                new global::Android.App.Instrumentation().CallActivityOnCreate(this, null);
                Pump(() => App.Core.CurrentAlbum != null);
            }
            catch
            {
                App?.Core.Dispose();
                SynchronizationContext.SetSynchronizationContext(mTestContext);
                throw;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Manager.Registrate(new ClientManager(), new ServerManager(), new MulticastManager(),
                new ThreadManager(), new AESManager(), Timer, new DiskFiles(), new Raltato.Droid.Wrappers.MultiTouchManager(1), null, new global::SharpDepend.Android.GraphicsDisplayManager(), new NoKeyboard(), null, null, new DeviceStatistics());
            global::SharpDepend.XamarinForms.Manager.Init();
            Forms.Init(this, bundle);
            App = AppStart.GetMainPage(this, null, new Version(3, 0, 0, 0));
            LoadApplication(App);
        }

        /// <summary>Runs the main Looper, ticking the GUI timer, until done or 10 s passed.</summary>
        public void Pump(Func<bool> done)
        {
            var handler = new Handler(Looper.MainLooper);
            var until = DateTime.UtcNow.AddSeconds(10);
            Action check = null;
            check = () =>
            {
                try
                {
                    Timer.Fire();
                }
                catch (OperationCanceledException) when (ExitRequested)
                {
                }
                if (done() || DateTime.UtcNow > until)
                    Looper.MainLooper.Quit();
                else
                    handler.PostDelayed(check, 5);
            };
            handler.Post(check);
            Looper.Loop();
            if (!done()) throw new TimeoutException();
        }

        public void LoadPlugins(IValraVoApplication application) { }
        public string GetNativePath(string relativePath) => Path.Combine(Root, "app", relativePath).Replace('\\', '/');
        public string GetNativeDocumentPath(string relativePath)
        {
            string folder = Path.Combine(Root, "docs", relativePath).Replace('\\', '/');
            Directory.CreateDirectory(folder);
            return folder;
        }
        public double GetDPIScale() => 1;
        public event Func<bool> OnBackPressedInMainPage;
        /// <summary>Back pressed while the app is on its main page, as MainActivity.OnBackPressed hands it on.</summary>
        public void BackPressedInMainPage() => OnBackPressedInMainPage();
        public bool ExitRequested { get; private set; }
        /// <summary>
        /// Android ends the process here (MainActivity kills it): nothing more of the app runs, the
        /// tick unwinds, and the animations the app left in SharpDepend's static list (its user-info
        /// message, which ticks the released App) end with it.
        /// </summary>
        public void RequestExit()
        {
            ExitRequested = true;
            ((IList)typeof(AnimationUtils<string>).GetField("sCurrentAnimations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            throw new OperationCanceledException("The process ends.");
        }

        /// <summary>Waits for the welcome (its timer would run into the next test), then ends the core.</summary>
        public void Dispose()
        {
            try
            {
                Pump(() => Welcome != null);
            }
            catch (Exception)
            {
                // Only cleanup: a failure here would hide the test's own.
            }
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            App.Core?.Dispose();
            sFirstTouch.SetValue(null, mFirstTouch);
            SynchronizationContext.SetSynchronizationContext(mTestContext);
            Directory.Delete(Root, true);
        }

        sealed class DeviceStatistics : IEnviromentStatisticsManager, IEnviromentStatistics
        {
            public IEnviromentStatistics EnviromentStatistics => this;
            public long AppMemoryUsed => GC.GetTotalMemory(false);
            public long TotalMemory => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            public int CPUSpeed => 0;
            public int CPUProcessors => System.Environment.ProcessorCount;
            public string Device => "test";
            public double ScaleFactor => 1;
        }
    }
}
