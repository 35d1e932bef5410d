// Stand-in for Android.Graphics.Canvas (Mono.Android): what a view draws on, the screen at the view's
// place; the bitmap's colours are copied as given (nothing is blended), clipped to the screen.
using System;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap mBitmap;
        readonly int mLeft, mTop;

        internal Canvas(Bitmap bitmap, int left, int top)
        {
            mBitmap = bitmap;
            mLeft = left;
            mTop = top;
        }

        public void DrawBitmap(int[] colors, int offset, int stride, int x, int y, int width, int height, bool hasAlpha, Paint paint)
        {
            int left = Math.Max(0, mLeft + x), right = Math.Min(mBitmap.Width, mLeft + x + width);
            for (int row = 0; row < height && right > left; row++)
            {
                int top = mTop + y + row;
                if (top >= 0 && top < mBitmap.Height)
                    Array.Copy(colors, offset + row * stride + left - mLeft - x, mBitmap.Pixels, top * mBitmap.Width + left, right - left);
            }
        }
    }
}
