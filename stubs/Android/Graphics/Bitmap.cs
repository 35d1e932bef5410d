// Stand-in for Android.Graphics.Bitmap (Mono.Android): ARGB colours, row by row.
using System;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        internal int[] Pixels { get; private set; }

        internal int Width { get; private set; }

        internal int Height { get; private set; }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // Unchecked here; Android throws if the area leaves the bitmap.
            for (int row = 0; row < height; row++)
                Array.Copy(Pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
        }
    }
}
