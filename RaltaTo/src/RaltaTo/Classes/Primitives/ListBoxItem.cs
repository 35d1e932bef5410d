/*
 * Builds a horizontal list row from an image and an expanding label, with a fixed scaled height of
 * 40 for both the requested and minimum height. It carries an arbitrary Item object for the code
 * that handles the row.
 */
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public class ListBoxItem : StackLayout
    {
        public object Item { get; private set; }

        public ListBoxItem(ImageSource image, string text, object item)
        {
            Orientation = StackOrientation.Horizontal;
            Image sideImage = new Image();
            sideImage.Source = image;
            Children.Add(sideImage);
            ZLabel caption = new ZLabel();
            caption.Text = text;
            caption.HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(caption);
            HorizontalOptions = LayoutOptions.FillAndExpand;
            HeightRequest = XExt.XSize(this, 40);
            MinimumHeightRequest = XExt.XSize(this, 40);
            Item = item;
        }
    }
}
