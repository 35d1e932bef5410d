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
            mFloatingWindow = new Window { Title = Title, Content = Content, Width = 640, Height = 480, Owner = Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible ? Application.Current.MainWindow : null };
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
