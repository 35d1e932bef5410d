/*
 * A ScrollView subclass whose LayoutChildren override passes straight through to the base layout.
 */
using Xamarin.Forms;

namespace RaltaTo.Classes
{
    public class ZScrollView : ScrollView
    {
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }
    }
}
