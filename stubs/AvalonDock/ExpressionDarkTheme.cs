// Stand-in for Xceed AvalonDock's themes (not served): each theme is a set of named brushes.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class ExpressionDarkTheme : Theme
    {
        public ExpressionDarkTheme() : base(Color.FromRgb(0x33, 0x33, 0x33), Color.FromRgb(0xDD, 0xDD, 0xDD)) { }
    }
}
