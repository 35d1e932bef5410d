/*
 * Scales layout sizes by platform and applies them as fixed view sizes.
 */
using Xamarin.Forms;

namespace RaltaTo.Classes
{
    public static class XExt
    {
        /// <summary>
        /// The view is ignored; this overload only allows the extension call syntax on views.
        /// </summary>
        public static double XSize(this View _this, double size)
        {
            return XSize(size);
        }

        /// <summary>
        /// For example, 70 gives 42 on Android, 56 on Windows phones, 105 on other Windows idioms,
        /// and 70 everywhere else.
        /// </summary>
        public static double XSize(this double size)
        {
            switch (Device.OS)
            {
                case TargetPlatform.Other:
                    return size;

                case TargetPlatform.iOS:
                    return size;

                case TargetPlatform.Android:
                    return size * 0.6;

                case TargetPlatform.WinPhone:
                    return size;

                case TargetPlatform.Windows:
                    switch (Device.Idiom)
                    {
                        case TargetIdiom.Phone:
                            return size * 0.8;

                        default:
                            return size* 1.5;
                    }

                default:
                    return size;
            }
        }

        /// <summary>
        /// Setting both the minimum and the requested width keeps layout from shrinking the view
        /// below the scaled size; the view is returned for chaining.
        /// </summary>
        public static View SetXWidth(this View _this, double size)
        {
            double finalsize = XSize(_this, size);
            _this.MinimumWidthRequest = finalsize;
            _this.WidthRequest = finalsize;
            return _this;
        }

        /// <summary>
        /// Same as SetXWidth for height, but returns nothing, so it cannot be chained.
        /// </summary>
        public static void SetXHeight(this View _this, double size)
        {
            double finalsize = XSize(_this, size);
            _this.MinimumHeightRequest = finalsize;
            _this.HeightRequest = finalsize;
        }
    }
}
