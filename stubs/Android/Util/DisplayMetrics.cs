// Stand-in for Android.Util.DisplayMetrics (Mono.Android): a 1280x720 screen at 1:1 density.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
        public float ScaledDensity { get; set; } = 1;
        public int WidthPixels { get; set; } = 1280;
        public int HeightPixels { get; set; } = 720;
    }
}
