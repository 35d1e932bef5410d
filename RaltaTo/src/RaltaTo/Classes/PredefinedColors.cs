/*
 * Holds a clock background color, assigned once in the static constructor and read-only outside
 * the class.
 */
using Xamarin.Forms;

namespace RaltaTo.Classes
{
    public static class PredefinedColors
    {
        static PredefinedColors()
        {
            ClockBackground = new Color(0.17, 0.19, 0.15);
        }

        public static Color ClockBackground { get; private set; }
    }
}
