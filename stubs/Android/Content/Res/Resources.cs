// Stand-in for Android.Content.Res.Resources (Mono.Android): the display's metrics.
namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}
