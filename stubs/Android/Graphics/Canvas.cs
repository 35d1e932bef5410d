// Stand-in for Android.Graphics.Canvas (Mono.Android): what a view draws on; there is no screen here.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        public void DrawBitmap(int[] colors, int offset, int stride, int x, int y, int width, int height, bool hasAlpha, Paint paint)
        {
        }
    }
}
