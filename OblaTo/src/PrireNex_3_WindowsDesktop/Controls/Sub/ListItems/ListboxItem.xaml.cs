/*
 * List entry control that shows an icon and keeps a text and an arbitrary object for its owner to
 * look up.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace PrireNex_3_WindowsDesktop.Controls.Sub.ListItems
{
  public partial class ListboxItem : UserControl
  {
    public string ItemText { get; private set; }
    public object Item { get; private set; }

    public ListboxItem(ImageSource image, string itemText, object item)
    {
      InitializeComponent();

      ItemText = itemText;
      Item = item;

      Icon.Source = image;
    }
  }
}
