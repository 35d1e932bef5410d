// Stand-in for Android.Views.Window (Mono.Android): the activity's window, its flags and its view
// tree: the decor view is attached to the window and fills the screen (the display's metrics).
using Android.Content;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        readonly ViewGroup mDecor;

        public Window(Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            mDecor = new ViewGroup(context);
            mDecor.DispatchAttachedToWindow();
            mDecor.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        /// <summary>
        /// The view becomes the window's content in place of the one before.
        /// </summary>
        public void SetContentView(View view)
        {
            mDecor.RemoveAllViews();
            mDecor.AddView(view);
        }
    }

    [System.Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024
    }
}
