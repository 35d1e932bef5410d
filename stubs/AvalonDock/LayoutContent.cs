// Stand-in for Xceed AvalonDock's layout model (not served): each element makes the WPF view it
// is shown with.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent
    {
        public string Title { get; set; }
        public string ContentId { get; set; }
        public object Content { get; set; }
        public abstract bool IsActive { get; set; }
    }
}
