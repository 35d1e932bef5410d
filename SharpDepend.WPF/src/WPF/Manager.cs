using SharpDepend.Classes;
using SharpDepend.Classes.Security;
using SharpDepend.Classes.Sockets;
using SharpDepend.Classes.Threading;

namespace SharpDepend.WPF
{
    /// <summary>
    /// The start of SharpDepend on WPF: registers the WPF services and the platform-neutral ones
    /// through SharpDepend.Manager. Call once on the GUI thread, before anything uses a service.
    /// </summary>
    public static class Manager
    {
        public static void Init()
        {
            // No camera service exists for this platform.
            SharpDepend.Manager.Registrate(
                new ClientManager(),
                new ServerManager(),
                new MulticastManager(),
                new ThreadManager(),
                new AESManager(),
                new GUITimerManager(),
                new FileManager(),
                new MultiTouchManager(),
                new DialogManager(),
                new GraphicsDisplayManager(),
                new KeyboardManager(),
                null,
                new OriginalStopwatch(),
                new EnviromentStatisticsManager());
        }
    }
}
