using Android.App;
using Android.Content;
using SharpDepend.Classes;
using SharpDepend.Classes.Security;
using SharpDepend.Classes.Sockets;
using SharpDepend.Classes.Threading;

namespace SharpDepend.Android
{
    /// <summary>
    /// The start of SharpDepend on Android: registers the Android services and the
    /// platform-neutral ones through SharpDepend.Manager. Call once from the activity's OnCreate,
    /// on the main thread, before anything uses a service.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// The activity SharpDepend was started with; native views are made with it.
        /// </summary>
        public static Context Context { get; private set; }

        public static void Init(Activity activity)
        {
            Context = activity;

            // Multi-touch and the dialogs are set by the app (MainActivity, App); no camera service
            // exists for this platform.
            SharpDepend.Manager.Registrate(
                new ClientManager(),
                new ServerManager(),
                new MulticastManager(),
                new ThreadManager(),
                new AESManager(),
                new GUITimerManager(),
                new FileManager(),
                null,
                null,
                new GraphicsDisplayManager(),
                new KeyboardManager(),
                null,
                new OriginalStopwatch(),
                new EnviromentStatisticsManager(activity));
        }
    }
}
