/*
 * A Label that picks a named font size for each platform and can size its font from its own
 * height. Setting AutoSizeScale recomputes the font at once through
 * XamarinFormsHelper.AutoTextSizeLabel. Setting AutoSize to true also hooks SizeChanged, so the
 * font follows every resize.
 */
using System;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    class ZLabel : Label
    {
        public ZLabel()
        {
            // This must come before the platform switch, because the setter immediately computes a
            // font size from the current height, and the switch then replaces that size with the
            // platform's named size.
            AutoSizeScale = 1.0;
            switch (Device.OS)
            {
                case TargetPlatform.Other:
                case TargetPlatform.iOS:
                case TargetPlatform.WinPhone:
                    FontSize = Device.GetNamedSize(NamedSize.Medium, this);
                    break;

                case TargetPlatform.Android:
                    FontSize = Device.GetNamedSize(NamedSize.Small, this);
                    break;

                case TargetPlatform.Windows:
                    // Windows phones get Medium and other Windows idioms get Large.
                    switch (Device.Idiom)
                    {
                        case TargetIdiom.Phone:
                            FontSize = Device.GetNamedSize(NamedSize.Medium, this);
                            break;

                        default:
                            FontSize = Device.GetNamedSize(NamedSize.Large, this);
                            break;
                    }
                    break;
            }
            TextColor = GlobalColors.LabelColor;
        }

        double mAutoSizeScale;
        public double AutoSizeScale
        {
            get
            {
                return mAutoSizeScale;
            }

            set
            {
                mAutoSizeScale = value;
                // Recomputes even when AutoSize is false; the handler ignores both arguments, so
                // passing null is harmless.
                ZLabel_SizeChanged(null, null);
            }
        }

        bool mAutoSize;
        public bool AutoSize
        {
            get
            {
                return mAutoSize;
            }

            set
            {
                // The equality guard keeps the handler from being subscribed twice, which would
                // resize twice for each SizeChanged.
                if (mAutoSize != value)
                {
                    mAutoSize = value;
                    if (value)
                    {
                        SizeChanged += ZLabel_SizeChanged;
                    }
                    else
                    {
                        SizeChanged -= ZLabel_SizeChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The font becomes height × 0.7 × AutoSizeScale, with a minimum of 1; for example, height
        /// 40 at scale 1.0 gives 28, and at scale 0.5 gives 14.
        /// </summary>
        private void ZLabel_SizeChanged(object sender, EventArgs e)
        {
            XamarinFormsHelper.AutoTextSizeLabel(this, AutoSizeScale);
        }
    }
}
