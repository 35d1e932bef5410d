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
    public abstract class LayoutElement
    {
        private FrameworkElement mView;

        /// <summary>
        /// The element as shown, made on first use.
        /// </summary>
        public FrameworkElement View
        {
            get { return mView ?? (mView = CreateView()); }
        }

        protected abstract FrameworkElement CreateView();
    }
}
