// Stand-in for Android.Graphics.Paint and Rect (Mono.Android).
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
    }

    public sealed class Rect : Java.Lang.Object
    {
    }
}
