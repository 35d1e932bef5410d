// Stand-in for Android.Widget.ScrollView (Mono.Android): a scrolling view group.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }
}
