/*
 * Shared Xamarin.Forms colors for the custom controls, built from red, green and blue fractions
 * from 0 to 1, with an optional fourth alpha fraction. The fields are static readonly, so every
 * control reads the same fixed values.
 */
using Xamarin.Forms;

namespace RaltaTo.Classes
{
    public static class GlobalColors
    {
        /// <summary>
        /// ZLabel applies this as its default text color.
        /// </summary>
        public static readonly Color LabelColor = new Color(0.5, 0.5, 0.5);
        public static readonly Color ButtonTextColor = new Color(0.9, 0.9, 0.9);
        public static readonly Color ButtonColor = new Color(0.2, 0.22, 0.26);
        public static readonly Color GreenButtonColor = new Color(0.4, 0.7, 0.4);
        public static readonly Color RedButtonColor = Color.Red;
        /// <summary>
        /// The fourth argument is alpha; 1.0 makes this color fully opaque.
        /// </summary>
        public static readonly Color PressedButtonColor = new Color(0.5464788732394367, 0.6957746478873239, 0.7183098591549296, 1.0);
        /// <summary>
        /// Alpha 0.425 makes this highlight partly transparent, so whatever is behind the control
        /// shows through.
        /// </summary>
        public static readonly Color HighlightButtonColor = new Color(0.3233333333333333, 0.4116666666666667, 0.425, 0.425);

        public static readonly Color HamburgerButtonColor = new Color(0.6, 0.62, 0.7);

        public static readonly Color DigitalDisplayTextColor = new Color(0.7607843137254902, 0.9686274509803922, 1.000000000000, 1.000000000000);
        public static readonly Color OscilatorBackgroundColor = Color.Black;
        /// <summary>
        /// ZEntry and ZPicker use this as their background.
        /// </summary>
        public static readonly Color ZGlobalGridColor = new Color(0.05, 0.05, 0.05);
        public static readonly Color ZGlobalGridColor2 = new Color(0.15, 0.15, 0.15);
        /// <summary>
        /// ZWP8Picker uses this as its background.
        /// </summary>
        public static readonly Color ZGlobalGridColor3 = new Color(0.18, 0.18, 0.18);

        public static readonly Color HeaderColor = new Color(0.9, 0.9, 0.9);

        /// <summary>
        /// Alpha 0.65 blends this orange with what lies behind it.
        /// </summary>
        public static readonly Color OrangeTextColor = new Color(1.0, 0.65, 0.0, 0.65);

        public static readonly Color DetailTextColor = new Color(0.5, 0.56, 0.7, 1.0);
    }
}
