// Stand-in for Android.App.UiAutomation (Mono.Android): what an instrumentation reads of the screen.
using Android.Graphics;

namespace Android.App
{
    public sealed class UiAutomation : Java.Lang.Object
    {
        /// <summary>
        /// A copy of the screen as the views last drew on it.
        /// </summary>
        public Bitmap TakeScreenshot()
        {
            var screen = Android.Views.View.Screen;
            var copy = new Bitmap(screen.Width, screen.Height);
            screen.Pixels.CopyTo(copy.Pixels, 0);
            return copy;
        }
    }
}
