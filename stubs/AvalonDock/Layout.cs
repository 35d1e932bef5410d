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

    [ContentProperty("RootPanel")]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    /// <summary>
    /// Children side by side (Horizontal) or one over the other (Vertical), with a splitter
    /// between each two.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutPanel : LayoutElement
    {
        private readonly ObservableCollection<LayoutElement> mChildren = new ObservableCollection<LayoutElement>();
        private Grid mGrid;

        public Orientation Orientation { get; set; }
        public ObservableCollection<LayoutElement> Children { get { return mChildren; } }

        public LayoutPanel()
        {
            mChildren.CollectionChanged += (sender, e) => Arrange();
        }

        protected override FrameworkElement CreateView()
        {
            mGrid = new Grid();
            Arrange();
            return mGrid;
        }

        private void Arrange()
        {
            if (mGrid == null)
                return;
            mGrid.Children.Clear();
            mGrid.RowDefinitions.Clear();
            mGrid.ColumnDefinitions.Clear();
            bool horizontal = Orientation == Orientation.Horizontal;
            for (int i = 0; i < mChildren.Count; i++)
            {
                if (i > 0)
                {
                    GridSplitter splitter = new GridSplitter { ResizeBehavior = GridResizeBehavior.PreviousAndNext, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                    AddCell(splitter, new GridLength(4), horizontal);
                }
                AddCell(mChildren[i].View, new GridLength(1, GridUnitType.Star), horizontal);
            }
        }

        private void AddCell(FrameworkElement element, GridLength size, bool horizontal)
        {
            if (element.Parent is Panel)
                ((Panel)element.Parent).Children.Remove(element);
            if (horizontal)
            {
                mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(element, mGrid.ColumnDefinitions.Count - 1);
            }
            else
            {
                mGrid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(element, mGrid.RowDefinitions.Count - 1);
            }
            mGrid.Children.Add(element);
        }
    }

    public class LayoutAnchorablePaneGroup : LayoutPanel
    {
    }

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
            if (mTabs != null)
                mTabs.Items.Remove(anchorable.Tab);
        }
    }

    public abstract class LayoutContent
    {
        public string Title { get; set; }
        public string ContentId { get; set; }
        public object Content { get; set; }
        public abstract bool IsActive { get; set; }
    }

    /// <summary>
    /// A page in a pane, shown as a tab, or floating in a window of its own.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private TabItem mTab;
        private Window mFloatingWindow;

        public LayoutAnchorablePane Parent { get; internal set; }

        internal TabItem Tab
        {
            get
            {
                if (mTab == null)
                    mTab = new TabItem { Header = Title, Content = Content };
                return mTab;
            }
        }

        public override bool IsActive
        {
            get { return mFloatingWindow != null ? mFloatingWindow.IsActive : mTab != null && mTab.IsSelected; }
            set
            {
                if (!value)
                    return;
                if (mFloatingWindow != null)
                    mFloatingWindow.Activate();
                else if (Parent != null)
                    Parent.Select(this);
            }
        }

        /// <summary>
        /// Back in its pane as the selected tab.
        /// </summary>
        public void Show()
        {
            if (mFloatingWindow != null)
            {
                mFloatingWindow.Close();
                return;
            }
            IsActive = true;
        }

        public void Hide()
        {
            if (Parent != null)
                Parent.Remove(this);
        }

        /// <summary>
        /// Out of its pane into a window of its own; closing the window docks it again.
        /// </summary>
        public void Float()
        {
            if (mFloatingWindow != null)
            {
                mFloatingWindow.Activate();
                return;
            }
            Hide();
            Tab.Content = null;
            mFloatingWindow = new Window { Title = Title, Content = Content, Width = 640, Height = 480, Owner = Application.Current != null ? Application.Current.MainWindow : null };
            mFloatingWindow.Closed += (sender, e) =>
            {
                mFloatingWindow.Content = null;
                mFloatingWindow = null;
                Tab.Content = Content;
                Show();
            };
            mFloatingWindow.Show();
        }
    }
}
