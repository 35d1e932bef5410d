// Stand-in for the device info of Xamarin.Forms.Platform.Android: the display's metrics.
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Read once: unlike Xamarin.Forms, this stub follows no later rotation or display change.
        /// </summary>
        readonly global::Android.Util.DisplayMetrics mMetrics;

        public AndroidDeviceInfo(Context context)
        {
            mMetrics = context.Resources.DisplayMetrics;
        }

        public override Size PixelScreenSize
        {
            get { return new Size(mMetrics.WidthPixels, mMetrics.HeightPixels); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(mMetrics.WidthPixels / mMetrics.Density, mMetrics.HeightPixels / mMetrics.Density); }
        }

        public override double ScalingFactor
        {
            get { return mMetrics.Density; }
        }
    }
}
