/*
 * Static registry that holds one instance of each platform service, filled in by Registrate or by
 * setting the properties one at a time. Other code reaches services through these properties:
 * Log's file output calls FileManager, so FileManager has to be set before WriteToFile is used.
 * ForcePlatform records the platform behind a one-time guard.
 */
using SharpDepend.Classes;
namespace SharpDepend {
    public static class Manager {

        /// <summary>
        /// A second call throws, because mPlatformSet stays true once this method has run.
        /// </summary>
        public static void ForcePlatform(Platform platform) {
            if (mPlatformSet)
                throw new System.Exception("Platform can only be set at once");
            CurrentPlatform = platform;
            mPlatformSet = true;
        }
        /// <summary>
        /// Becomes true after the first ForcePlatform call, and no shown code resets it.
        /// </summary>
        private static bool mPlatformSet = false;

        public static Platform CurrentPlatform { get; set; }

        public static ISocketClientManager SocketClientManager { get; set; }
        public static ISocketServerManager SocketServerManager { get; set; }
        public static ISocketMulticastManager SocketMulticastManager { get; set; }
        public static IThreadManager ThreadManager { get; set; }
        public static IAESSecurityManager AESSecurityManager { get; set; }
        public static IGUITimerManager GUITimerManager { get; set; }
        public static IFileManagerManager FileManager { get; set; }
        public static IMultiTouchManager MultiTouch { get; set; }
        public static IDialogManager DialogManager { get; set; }
        public static IGraphicsDisplayManager GraphicsDisplayManager { get; set; }
        public static IKeyboardManager KeyboardManager { get; set; }
        public static ICameraManager CameraManager { get; set; }
        public static IStopwatchManager StopwatchManager { get; set; }
        public static IEnviromentStatisticsManager EnviromentStatisticsManager { get; set; }

        internal static volatile object GraphicsLocker = new object();

        /// <summary>
        /// Assigns every service in one call and replaces any earlier ones. None of the arguments
        /// is checked for null.
        /// </summary>
        public static void Registrate(ISocketClientManager socketClient, ISocketServerManager socketServer, ISocketMulticastManager socketMulticastManager, IThreadManager thread, IAESSecurityManager aesSecurityManager, IGUITimerManager guiTimerManager, IFileManagerManager fileManager, IMultiTouchManager multiTouch, IDialogManager dialogManager, IGraphicsDisplayManager graphicsDisplayManager, IKeyboardManager keyboardManager, ICameraManager cameraManager, IStopwatchManager stopwatchManager, IEnviromentStatisticsManager enviromentStatisticsManager) {
            SocketClientManager = socketClient;
            SocketServerManager = socketServer;
            SocketMulticastManager = socketMulticastManager;
            ThreadManager = thread;
            AESSecurityManager = aesSecurityManager;
            GUITimerManager = guiTimerManager;
            FileManager = fileManager;
            MultiTouch = multiTouch;
            DialogManager = dialogManager;
            GraphicsDisplayManager = graphicsDisplayManager;
            KeyboardManager = keyboardManager;
            CameraManager = cameraManager;
            StopwatchManager = stopwatchManager;
            EnviromentStatisticsManager = enviromentStatisticsManager;

            // Runs after GUITimerManager is assigned above, so the TouchManager gets the timer
            // passed in this call. Each Registrate call replaces the previous TouchManager.
            sTouchManager = new TouchManager(GUITimerManager);
        }
        private static TouchManager sTouchManager = null;
    }
}
