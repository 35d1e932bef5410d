/*
 * Builds a tree out of nested vertical StackLayouts: each TreeViewItem shows a header row of icon,
 * label and spacer, with its child items stacked below. TreeView wraps a hidden root item in a
 * scroll view and keeps mCommands, a map from every added item to itself, which decides whether an
 * item can be selected. Tapping an item sets the owner's SelectedItem, which recolors the old and
 * new labels, and then posts the click callback to the main thread. A child can be added only
 * after its parent's Owner is set, because Add reads Owner.mCommands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    class TreeViewItem : StackLayout, IEnumerable<TreeViewItem>
	{
        StackLayout mUpper;
        Label mLabel;
        Image mIcon;
        BoxView mSpacer;

		internal List<TreeViewItem> mNodes;

        /// <summary>
        /// Counts parent steps from this element up to the one whose parent view is Owner: the root
        /// item gives 0, a top-level item 1, and its child 2.
        /// </summary>
        public int Deep
        {
            get
            {
                int result = 0;
                Element e = this;
                while (e.ParentView != Owner)
                {
                    e = e.Parent;
                    result++;
                }
                return result;
            }
        }

		public TreeViewItem()
		{
            Orientation = StackOrientation.Vertical;

            mSpacer = new BoxView();

            mLabel = new Label() ;

            mLabel.FontSize = 28;
            mLabel.TextColor = Color.White;

            mIcon = new Image() { WidthRequest = 32, HeightRequest = 32 };

            mUpper = new StackLayout() { Orientation = StackOrientation.Horizontal };

            mUpper.Children.Add(mIcon);
            mUpper.Children.Add(mLabel);
            mUpper.Children.Add(mSpacer);

            this.Children.Add(mUpper);

            mNodes = new List<TreeViewItem>();

            BackgroundColor = GlobalColors.ZGlobalGridColor;
        }

        public void Add(TreeViewItem item)
        {
            Add(item, (i) => { });
        }
        public void Add(TreeViewItem item, Action<TreeViewItem> clicked)
        {
            // The child inherits this node's tree; the mCommands entry is what makes it
            // selectable, and adding the same item twice throws.
            item.Owner = Owner;
            mNodes.Add(item);
            base.Children.Add(item);
            Owner.mCommands.Add(item, item);

            // UI stuff \/
            {
                var tap = new TapGestureRecognizer(
                    (view) =>
                {
                    // Taps within 100 ms of the previous tap on any item are ignored, because
                    // mLastTapTime is static and shared by all items.
                    int ticksnow = Environment.TickCount;
                    if (ticksnow - mLastTapTime < 100)
                        return; // lock
                    mLastTapTime = ticksnow;

                    Owner.SelectedItem = item;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        clicked?.Invoke(item);
                    });

                });
                item.GestureRecognizers.Add(tap);

                // Indents the child by 20 units per level of this parent: children of the root are
                // not shifted, and children of a top-level item are shifted by XSize of 20.
                var tx = XExt.XSize(this, Deep * 20);
                item.mIcon.TranslationX = tx;
                item.mLabel.TranslationX = tx;
            }
        }

        static int mLastTapTime;

        public void Remove(TreeViewItem item)
        {
            // Only this item's own entry leaves mCommands; entries for its descendants stay.
            Owner.mCommands.Remove(item);

            mNodes.Remove(item);
            base.Children.Remove(item);
		}

		public new bool IsSelected
		{
			get;
			set;
		}

		public new bool IsExpanded 
		{
			get;
			set;
		}

		public new double FontSize
		{
			get;
			set;
		}

		public new bool FontBold
		{
			get;
			set;
		}

        public string Header
        {
            get
            {
                return mLabel.Text;
            }
            set
            {
                mLabel.Text = value;
            }
        }
            
        public object Tag
		{
			get;
			set;
		}


        public ImageSource Icon
        {
            get
            {
                return mIcon.Source;
            }
            set
            {
                mIcon.Source = value;
            }
        }

		public TreeView Owner
		{
			get;
			internal set;
		}

        public new IEnumerator<TreeViewItem> GetEnumerator()
        {
            return mNodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mNodes.GetEnumerator();
        }

        /// <summary>
        /// Marks selection through the label's background only, not the whole item's.
        /// </summary>
        internal void Selected(bool selected)
        {
            if (selected)
                mLabel.BackgroundColor = new Color(.2, .3, 1);
            else
                mLabel.BackgroundColor = Color.Transparent;
        }

        public override string ToString()
        {
            return mLabel.Text;
        }
    }

	class TreeView : ScrollView
	{
		TreeViewItem Root;
		internal Dictionary<object, TreeViewItem> mCommands;

        /// <summary>
        /// Exposes the root item's children, which include the root's own header row at index 0
        /// ahead of the items.
        /// </summary>
        public IList<View> Children { get { return Root.Children; } }

        public TreeView()
		{
			mCommands = new Dictionary<object, TreeViewItem>();

            Root = new TreeViewItem();
            Root.Orientation = StackOrientation.Vertical;
            Root.Owner = this;
            base.Content = Root;

            BackgroundColor = GlobalColors.ZGlobalGridColor;
        }

        public void Clear()
		{
            LastTapped = null;

            // Walks backwards because Root.Remove shrinks mNodes during the loop.
            for (int i = Root.mNodes.Count-1; i >= 0; i--)
            {
                var node = Root.mNodes[i];
                node.Owner = null;
                Root.Remove(node);
            }
        }
        public void Remove(TreeViewItem item)
        {
            item.Owner = null;
            Root.Remove(item);
        }
        public void Add(TreeViewItem subitem)
        {
            subitem.Owner = this;
            Root.Add (subitem);
		}

		public void Add(TreeViewItem subitem, Action<TreeViewItem> selectedItem)
        {
			subitem.Owner = this;
            Root.Add(subitem, selectedItem);
        }

		public TreeViewItem LastTapped 
		{
			get; private set; 
		}

		public TreeViewItem SelectedItem 
		{
			get
			{
				return LastTapped;
			}
			set
            {
                // Null and the current item are both ignored, so selection cannot be cleared here;
                // items missing from mCommands are ignored as well.
                if (value == null || (value != null && value.Equals(LastTapped)))
                    return;
                if (mCommands.ContainsKey(value))
                {
                    if (LastTapped != null && mCommands.ContainsKey(LastTapped))
                        UnselectCell(mCommands[LastTapped]);

                    var newitem = mCommands[value];
                    LastTapped = value;
                   SelectCell(newitem);
                }
            }
		}

        static void SelectCell(TreeViewItem cell)
        {
            cell.Selected(true);
        }

        static void UnselectCell(TreeViewItem cell)
        {
            cell.Selected(false);
        }
    }
}
