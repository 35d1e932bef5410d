// Stand-in for Android.Views.Window (Mono.Android): the activity's window and its flags.
namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }
    }

    [System.Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }
}
