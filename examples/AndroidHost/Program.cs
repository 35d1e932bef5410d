using System;
using System.Globalization;
using System.IO;
using Android.App;
using Android.OS;

namespace AndroidHost
{
    /// <summary>
    /// What Android does for the app, on the stand-in: the process's main thread gets its Looper,
    /// the launcher activity is created and taken through OnCreate, OnStart and OnResume, the main
    /// thread's queue and timers run for the seconds given (5 by default), then the activity is
    /// paused, stopped and destroyed. What the app logs goes to logcat, the console here.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 5;

            // Android gives every app a home folder that exists; the app keeps its files there.
            Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify));

            Looper.PrepareMainLooper();

            var instrumentation = new Instrumentation();
            var activity = new Raltato.Droid.MainActivity();
            instrumentation.CallActivityOnCreate(activity, null);
            instrumentation.CallActivityOnStart(activity);
            instrumentation.CallActivityOnResume(activity);

            new Handler(Looper.MainLooper).PostDelayed(Looper.MainLooper.Quit, (long)(seconds * 1000));
            Looper.Loop();

            instrumentation.CallActivityOnPause(activity);
            instrumentation.CallActivityOnStop(activity);
            instrumentation.CallActivityOnDestroy(activity);
            return 0;
        }
    }
}
