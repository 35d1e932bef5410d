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
    /// <summary>
    /// Its anchorables as the tabs of one tab control.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutAnchorablePane : LayoutElement
    {
        private readonly ObservableCollection<LayoutAnchorable> mChildren = new ObservableCollection<LayoutAnchorable>();
        private TabControl mTabs;

        public ObservableCollection<LayoutAnchorable> Children { get { return mChildren; } }

        public LayoutAnchorablePane()
        {
            mChildren.CollectionChanged += Children_CollectionChanged;
        }

        protected override FrameworkElement CreateView()
        {
            mTabs = new TabControl();
            foreach (LayoutAnchorable anchorable in mChildren)
                mTabs.Items.Add(anchorable.Tab);
            return mTabs;
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LayoutAnchorable anchorable in e.NewItems)
                {
                    anchorable.Parent = this;
                    if (mTabs != null)
                        mTabs.Items.Add(anchorable.Tab);
                }
            }
            // Removed anchorables keep this pane as Parent here; AvalonDock's layout groups clear
            // the Parent of removed children.
            if (e.OldItems != null && mTabs != null)
            {
                foreach (LayoutAnchorable anchorable in e.OldItems)
                    mTabs.Items.Remove(anchorable.Tab);
            }
        }

        internal void Select(LayoutAnchorable anchorable)
        {
            if (mTabs != null && !mTabs.Items.Contains(anchorable.Tab))
                mTabs.Items.Add(anchorable.Tab);
            anchorable.Tab.IsSelected = true;
        }

        internal void Remove(LayoutAnchorable anchorable)
        {
            // Only the tab goes and Children keeps the anchorable; AvalonDock's Hide takes it out
            // of the pane.
            if (mTabs != null)
                mTabs.Items.Remove(anchorable.Tab);
        }
    }
}
