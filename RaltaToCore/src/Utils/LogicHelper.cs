/*
 * Sets a caller's flag to true when a pair of values differs and never clears it, so several
 * comparisons can be OR-ed into one flag.
 */
namespace RaltaTo.Core.Utils
{
    public static class LogicHelper
    {
        public static void HasChanged(double a, double b, ref bool or_operator)
        {
            if (a != b) or_operator = true;
        }

        public static void HasChanged(bool a, bool b, ref bool or_operator)
        {
            if (a != b) or_operator = true;
        }
    }
}
