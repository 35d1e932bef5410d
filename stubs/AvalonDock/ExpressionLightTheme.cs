// Stand-in for Xceed AvalonDock's themes (not served): each theme is a set of named brushes.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class ExpressionLightTheme : Theme
    {
        public ExpressionLightTheme() : base(Color.FromRgb(0xF0, 0xF0, 0xF0), Color.FromRgb(0x20, 0x20, 0x20)) { }
    }
}
