// Stand-in for Xceed AvalonDock's themes (not served): each theme is a set of named brushes.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class GenericTheme : Theme
    {
        public GenericTheme() : base(SystemColors.ControlColor, SystemColors.ControlTextColor) { }
    }
}
