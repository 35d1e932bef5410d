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
                // Each child gets an equal star share, with 4-pixel splitters between; in
                // AvalonDock the layout model builds no view: the DockingManager makes the
                // controls and sizes children by their DockWidth or DockHeight.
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
}
