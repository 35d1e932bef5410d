using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using PrireNex_3;
using Raltato.Droid;

namespace ValraVo.Tests.Android
{
    /// <summary>
    /// The mobile program on the Android stand-in, as AndroidHost starts it: Android takes the
    /// launcher activity through its lifecycle and the test thread runs the main thread's queue.
    /// The app outlives its activities (MainActivity keeps it for the process).
    /// </summary>
    public sealed class AndroidRig : IDisposable
    {
        public readonly Instrumentation Android = new Instrumentation();

        public MainActivity Activity { get; private set; }

        public App App => App.Instance;

        public AndroidRig()
        {
            // As in a new process: no licence yet (an earlier core of this test run installs its own).
            typeof(ValraVo.Utils.LicenseManager).GetField("mLicense", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The main Looper's context stays on this thread only while the rig runs it; xunit's comes back.
            var context = SynchronizationContext.Current;
            try
            {
                Create();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>Launches the activity and runs the main thread until the core has loaded its album.</summary>
        public void Create()
        {
            Looper.PrepareMainLooper();
            Activity = new MainActivity();
            Android.CallActivityOnCreate(Activity, null);
            Android.CallActivityOnStart(Activity);
            Android.CallActivityOnResume(Activity);
            Pump(() => App.Core.CurrentAlbum != null && App.Core.LoadingState == RaltaTo.Core.LoadingState.Loaded);
        }

        public void Destroy()
        {
            Android.CallActivityOnPause(Activity);
            Android.CallActivityOnStop(Activity);
            Android.CallActivityOnDestroy(Activity);
        }

        /// <summary>Runs the main thread's queue on this thread until done holds, 20 s at most.</summary>
        public void Pump(Func<bool> done)
        {
            Looper.PrepareMainLooper();
            var handler = new Handler(Looper.MainLooper);
            var until = DateTime.UtcNow.AddSeconds(20);
            bool timedOut = false;
            Action check = null;
            check = () =>
            {
                if (done() || (timedOut = DateTime.UtcNow > until))
                    Looper.MainLooper.Quit();
                else
                    handler.PostDelayed(check, 10);
            };
            handler.Post(check);
            Looper.Loop();
            if (timedOut)
                throw new TimeoutException();
        }

        public void Dispose()
        {
            Destroy();
            App.Core?.Dispose();
        }
    }
}
