/*
 * A Xamarin.Forms view that holds an int pixel buffer and a render size and signals through two
 * events. BeginRender zeroes the buffer, EndRender asks the UI thread to raise CallRender, and
 * SetResolution raises ResolutionChanged only on a real size change.
 */
using System;
using Xamarin.Forms;

namespace RaltaTo.Wrappers.Elements
{
    public class BitmapView : View
    {
        /// <summary>
        /// Degree and radian factors, for example 90 * ToRadian is about 1.5708.
        /// </summary>
        public static float ToRadian = (float)(Math.PI / 180);
        public static float ToDegrees = (float)(180 / Math.PI);

        public object WP8CustomUIElement { get; set; }
        public int[] BitmapArray { get; set; }
        public int RenderWidth { get; private set; }
        public int RenderHeight { get; private set; }

        public event Action CallRender;
        public event Action ResolutionChanged;

        public BitmapView(int width, int height)
        {
            SetResolution(width, height);
        }

        public void SetResolution(int width, int height)
        {
            // Equal sizes do nothing, so new BitmapView(0, 0) leaves the default zero size and
            // raises nothing.
            if (RenderWidth != width || RenderHeight != height)
            {
                RenderWidth = width;
                RenderHeight = height;

                if (ResolutionChanged != null) ResolutionChanged();
            }
        }

        public void BeginRender()
        {
            if (BitmapArray != null) Array.Clear(BitmapArray, 0, BitmapArray.Length);
        }

        public void EndRender()
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked on the main thread, so a buffer or handler removed after EndRender
                    // is skipped.
                    if (BitmapArray != null && CallRender != null) CallRender();
                });
        }
    }
}
