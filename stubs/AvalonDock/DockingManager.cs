// Stand-in for Xceed AvalonDock's DockingManager (not served): shows its Layout as split panes of
// tabs and applies a theme's brushes.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot mLayout;
        private Theme mTheme;

        public LayoutRoot Layout
        {
            get { return mLayout; }
            set
            {
                mLayout = value;
                Content = value != null && value.RootPanel != null ? value.RootPanel.View : null;
            }
        }

        /// <summary>
        /// The theme's brushes become this control's resources, its background and foreground.
        /// </summary>
        public Theme Theme
        {
            get { return mTheme; }
            set
            {
                if (mTheme != null)
                    Resources.MergedDictionaries.Remove(mTheme.Resources);
                mTheme = value;
                if (value == null)
                    return;
                Resources.MergedDictionaries.Add(value.Resources);
                Background = value.Resources[Theme.BackgroundKey] as Brush;
                Foreground = value.Resources[Theme.ForegroundKey] as Brush;
            }
        }
    }
}
