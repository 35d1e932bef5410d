// Stand-in for the view extensions of Xamarin.Forms.Platform.Android.
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view)
        {
            view.Parent?.RemoveView(view);
        }
    }
}
