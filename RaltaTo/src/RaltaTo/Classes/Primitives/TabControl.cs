/*
 * A two-row tab control: the top row holds one toggle button per tab, and the bottom row holds a
 * scroll view showing the selected tab's content. Add creates each button, puts it in a group
 * unique to this control, and records it in two dictionaries that map tab to button and button to
 * tab. A click on a checked button swaps the content and raises SelectionChanged, and a
 * SelectedIndex assignment goes through the same handler. The first tab added is selected without
 * raising the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public class TabItem
    {
        public View Content { get; internal set; }
        public string Header { get; internal set; }
        public object Tag { get; internal set; }
    }

    internal class TabControl : Grid
    {
        /// <summary>
        /// Add order sets both each tab's button column and the value SelectedIndex returns.
        /// </summary>
        List<TabItem> mItems = new List<TabItem>();
        ContentView mContent = new ContentView();
        Grid mTabItems = new Grid();
        Dictionary<TabItem, ZToggleButton> mButtons = new Dictionary<TabItem, ZToggleButton>();
        Dictionary<ZToggleButton, TabItem> mButtonsInv = new Dictionary<ZToggleButton, TabItem>();

        public TabControl()
        {
            // The header row is 70 units scaled by XSize, for example 42 on Android.
            RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(70) });
            RowDefinitions.Add(new RowDefinition());

            Children.Add(mTabItems);

            ScrollView lScrollView = new ScrollView();
            Grid.SetRow(lScrollView, 1);
            Children.Add(lScrollView);
            lScrollView.Content = mContent;
        }

        /// <summary>
        /// Null until the first Add, which SelectedIndex reports as -1.
        /// </summary>
        TabItem mCurrentTabItem = null;

        internal void Add(TabItem tab)
        {
            ZToggleButton but = new ZToggleButton();
            // The group name includes this instance's hash code, so each TabControl's buttons sit
            // in their own group.
            ZToggleButton.Group("TabControl" + GetHashCode(), but);
            but.Clicked += ButtonCommandParameter_Clicked;
            // The content view travels on the button and is cast back to View in the click
            // handler.
            but.Tag = tab.Content;
            but.BaseButton.Text = tab.Header;
            // The column is the tab count before this add, so tabs run 0, 1, 2 from left to right
            // in add order.
            Grid.SetColumn(but, mItems.Count);

            mItems.Add(tab);
            mTabItems.Children.Add(but);
            mButtons.Add(tab, but);
            mButtonsInv.Add(but, tab);

            // Only the first tab is selected here, and SelectionChanged is not raised for it.
            if (mCurrentTabItem == null)
            {
                mCurrentTabItem = tab;
                mContent.Content = (View)but.Tag;
                but.IsChecked = true;
            }
        }

        private void ButtonCommandParameter_Clicked(object sender, EventArgs e)
        {
            ZToggleButton but = sender as ZToggleButton;
            // Clicks that leave the button unchecked change nothing, so only the newly checked tab
            // drives the content and the event.
            if (but.IsChecked)
            {
                mCurrentTabItem = mButtonsInv[but];
                try
                {
                    mContent.Content = (View)((ZToggleButton)sender).Tag;
                }
                catch (Exception ex)
                {
                }
                if (SelectionChanged != null)
                {
                    SelectionChanged(mButtonsInv[but]);
                }
            }
        }

        public event Action<TabItem> SelectionChanged;

        public int SelectedIndex
        {
            get
            {
                if (mCurrentTabItem == null)
                {
                    return -1;
                }
                else
                {
                    return mItems.IndexOf(mCurrentTabItem);
                }
            }

            set
            {
                // Throws ArgumentOutOfRangeException for an index outside the tabs, including -1.
                var tabItem = mItems[value];
                mCurrentTabItem = tabItem;
                // Checks this tab's button and unchecks the others, as a click in the group does,
                // then goes through the click handler so content and event follow.
                foreach (var button in mButtons.Values)
                {
                    button.IsChecked = button == mButtons[tabItem];
                    button.BaseButton.LockClick = button.IsChecked;
                }
                ButtonCommandParameter_Clicked(mButtons[tabItem], EventArgs.Empty);
            }
        }
    }
}
