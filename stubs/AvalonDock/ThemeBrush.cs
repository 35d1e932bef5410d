// Stand-in for Xceed AvalonDock's themes (not served): each theme is a set of named brushes.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class ThemeBrush
    {
        public string Key { get; private set; }
        public Brush Brush { get; private set; }

        public ThemeBrush(string key, Brush brush)
        {
            Key = key;
            Brush = brush;
        }
    }
}
