/*
 * Builds an overlay menu as a two-column Grid: the left column holds a dark panel showing the menu
 * list, and the right column is a tap area that closes the menu. AddButton turns slash-separated
 * paths into a tree of MenuButton objects. Top-level buttons go in mButtons and children go in
 * each parent's mSubButton. Show and Hide run frame animations whose callbacks, Showing and
 * Hiding, fade the dimmed background and the list, and Showing fills the list with the top-level
 * buttons when it finishes. Clicking a parent swaps the list to its children plus a Back button,
 * and Back restores the top level.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;

namespace RaltaTo.Classes.Primitives
{
    /// <summary>
    /// Holds the left and right column widths for each orientation. Showing only reads the left
    /// value of the chosen pair, as star units out of 100.
    /// </summary>
    public struct HamburgerMenuLayout {
        public HamburgerMenuLayout(double landscapeLeftWidth, double landscapeRightWidth, double portrainLeftWidth, double portrainRightWidth) {
            this.LandscapeLeftWidth = landscapeLeftWidth;
            this.LandscapeRightWidth = landscapeRightWidth;
            this.PortrainLeftWidth = portrainLeftWidth;
            this.PortrainRightWidth = portrainRightWidth;
        }
        public double LandscapeLeftWidth, LandscapeRightWidth, PortrainLeftWidth, PortrainRightWidth;
    }

    public class HamburgerMenu : Grid
    {
        ColumnDefinition mLeft;
        ColumnDefinition mRight;
        /// <summary>
        /// Left-column panel. Its Content is set to mContent by the fade helpers, so the list only
        /// appears once one of them has run.
        /// </summary>
        ContentView mContentPlaceholder;
        StackLayout mContent;

        /// <summary>
        /// Top-level buttons only. Nested buttons live in their parent's mSubButton and are reached
        /// through button_Clicked.
        /// </summary>
        List<MenuButton> mButtons;
        MenuButton mBack;
        MenuButton mCloseMenu;

        /// <summary>
        /// Placeholders that the constructor overwrites with the landscape values from the layout
        /// before any column is sized.
        /// </summary>
        double mLeftSize = 50;
        double mRightSize = 50;

        internal static Color BACKGROUND_COLOR = new Color(0.1, 0.1, 0.1);
        internal static Color ROW_COLOR = new Color(0.16, 0.16, 0.16);

        HamburgerMenuLayout mLayout;

        /// <summary>
        /// Maps every registered path to its button, including the intermediate paths such as "A"
        /// and "A/B" that AddButton creates for "A/B/C", so later paths can find their parents.
        /// </summary>
        Dictionary<string, MenuButton> mTreeButtons = new Dictionary<string, MenuButton>();

        /// <summary>
        /// Reads IsVisible, which Hiding only clears at the end of the hide animation, so this
        /// stays true while the menu is fading out.
        /// </summary>
        public bool IsShown
        {
            get
            {
                return this.IsVisible;
            }
        }

        /// <summary>
        /// Showing hides every child of this list on open and re-shows only the registered buttons
        /// and the close button, so views added here directly end up hidden.
        /// </summary>
        public IList<View> MenuChildren
        {
            get
            {
                return mContent.Children;
            }
        }

        const double BackgroundAlpha = 0.7;
        const uint AnimationSpeed = 200;

        /// <summary>
        /// Raised with true at the start of Show, before the animation runs, and with false only
        /// when the hide animation completes.
        /// </summary>
        public event Action<bool> OnHamburgerMenuVisibilityChanged;

        public HamburgerMenu(HamburgerMenuLayout layout)
        {
            mLayout = layout;
            mLeftSize = layout.LandscapeLeftWidth;
            mRightSize = layout.LandscapeRightWidth;
            mButtons = new List<MenuButton>();
            mBack = new MenuButton("Back");
            MenuButton.SetDefaultTextSize(mBack);
            mBack.Clicked += mBack_Clicked;
            mBack.Image = XamarinFormsHelper.ResourceImage("Images/MenuIcons/exit.png");
            mCloseMenu = new MenuButton("Close menu");
            MenuButton.SetDefaultTextSize(mCloseMenu);
            mCloseMenu.Image = XamarinFormsHelper.ResourceImage("Images/MenuIcons/exit.png");
            mCloseMenu.Clicked += mCloseMenu_Clicked;
            mContentPlaceholder = new ContentView();
            mContent = new StackLayout();
            mLeft = new ColumnDefinition();
            mRight = new ColumnDefinition();
            mLeft.Width = new GridLength(mLeftSize, GridUnitType.Star);
            mRight.Width = new GridLength(mRightSize, GridUnitType.Star);
            ColumnDefinitions.Add(mLeft);
            ColumnDefinitions.Add(mRight);
            mContentPlaceholder = new ContentView();
            mContentPlaceholder.BackgroundColor = BACKGROUND_COLOR;
            Children.Add(mContentPlaceholder);

            // Column 1 stays empty apart from this filler, so a tap anywhere right of the panel
            // closes the menu.
            ContentView filler = new ContentView();
            TapGestureRecognizer tap = new TapGestureRecognizer(OnTap);
            filler.GestureRecognizers.Add(tap);
            Grid.SetColumn(filler, 1);
            Children.Add(filler);

            // Starts the hide animation so the menu finishes hidden, disabled and scaled to zero.
            // This also raises the visibility event with false once.
            this.Hide();
        }

        void RefreshHamburgerBounds(double width, double height)
        {
            // Width greater than height picks the landscape pair, so 800x600 is landscape and a
            // square or 600x800 area is portrait.
            if (width > height)
            {
                this.mLeftSize = mLayout.LandscapeLeftWidth;
                mRightSize = mLayout.LandscapeRightWidth;
            }
            else
            {
                this.mLeftSize = mLayout.PortrainLeftWidth;
                mRightSize = mLayout.PortrainRightWidth;
            }
        }

        /// <summary>
        /// Start at -1 so the first real allocation always differs and refreshes the bounds. Show
        /// also checks these for being positive before using them.
        /// </summary>
        double mLastWidth = -1;
        double mLastHeight = -1;

        protected override void OnSizeAllocated(double width, double height)
        {
            if (mLastWidth != width || mLastHeight != height)
            {
                mLastWidth = width;
                mLastHeight = height;
                RefreshHamburgerBounds(width, height);

            }
            base.OnSizeAllocated(width, height);
        }

        void OnTap(View view)
        {
            // Hide is queued onto the main thread because the tap callback's thread is not
            // assumed.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Hide();
            });
        }

        void mCloseMenu_Clicked(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Puts the view in the panel and fades it to 0 when toRight is true or to 1 otherwise over
        /// AnimationSpeed ms. whenDone runs as a task continuation once the fade ends.
        /// </summary>
        void AnimatePanelRight(View view, bool toRight, Action<System.Threading.Tasks.Task<bool>> whenDone)
        {
            mContentPlaceholder.Content = view;
            view.FadeTo(toRight ? 0.0 : 1.0, AnimationSpeed, Easing.SinInOut).ContinueWith(whenDone);
        }

        /// <summary>
        /// Same fade as AnimatePanelRight. Callers use it for the fade-in after the list is rebuilt
        /// and for the fade-out before a submenu opens.
        /// </summary>
        void AnimatePanelLeft(View view, bool toLeft, Action<System.Threading.Tasks.Task<bool>> whenDone)
        {
            mContentPlaceholder.Content = view;
            view.FadeTo(toLeft ? 0.0 : 1.0, AnimationSpeed, Easing.SinInOut).ContinueWith(whenDone);
        }

        public void Show()
        {
            // Uses the last allocated size, so the orientation picked depends on the screen.
            if (mLastWidth > 0 && mLastHeight > 0)
            {
                RefreshHamburgerBounds(mLastWidth, mLastHeight);
            }
            mContent.Opacity = 0;
            IsVisible = true;
            // Drives Showing with values eased from 0 to 1, ticking every 16 ms for 150 ms.
            this.Animate("ShowMenu", Showing, 16, 150, Easing.SinOut);
            // The event is copied to a local so a handler removed on another thread cannot null it
            // between the check and the call.
            Action<bool> subShown = OnHamburgerMenuVisibilityChanged;
            if (subShown != null)
            {
                subShown(true);
            }
        }
        public void Hide()
        {
            this.Animate("HideMenu", Hiding, 16, 150, Easing.SinIn);
        }

        void Showing(double value)
        {
            // On the first tick, the menu is re-enabled and rescaled, undoing what Hiding's final
            // tick set, and the columns are sized from the current orientation.
            if (value == 0)
            {
                IsVisible = true;
                IsEnabled = true;
                Scale = 1.0;
                // The right column gets the rest of 100, so a left width of 30 gives star widths
                // 30 and 70, about 30% and 70% of the width.
                double widthUnits = mLeftSize * 1;
                mLeft.Width = new GridLength(widthUnits, GridUnitType.Star);
                mRight.Width = new GridLength(100 - widthUnits, GridUnitType.Star);
            }
            mContent.Opacity = value;
            BackgroundColor = new Color(0, 0, 0, BackgroundAlpha * value);
            if (value == 1.0)
            {
                // At the end of the animation the list is rebuilt: everything is hidden, then each
                // top-level button is added once and shown. A submenu or Back left visible from
                // the last session is therefore reset.
                foreach (var child in this.mContent.Children)
                {
                    child.IsVisible = false;
                }
                foreach (var but in mButtons)
                {
                    if (!mContent.Children.Contains(but))
                    {
                        mContent.Children.Add(but);
                    }
                    but.IsVisible = true;
                }
                // Removing then re-adding keeps the close button last, below the top-level
                // buttons.
                mContent.Children.Remove(mCloseMenu);
                mContent.Children.Add(mCloseMenu);
                mCloseMenu.IsVisible = true;
                AnimatePanelLeft(mContent, false, (done2) =>
                {
                });
            }
        }

        void Hiding(double value)
        {
            // The background alpha goes from 0.7 at value 0 down to 0 at value 1, the reverse of
            // Showing.
            BackgroundColor = new Color(0, 0, 0, BackgroundAlpha - BackgroundAlpha * value);
            mContent.Opacity = 1.0 - value;
            // Uses >= rather than == so the final tick still hides the menu if easing overshoots
            // 1.
            if (value >= 1.0)
            {
                IsVisible = false;
                IsEnabled = false;
                Scale = 0.0;
                var subOnHamburgerMenuVisibilityChanged = OnHamburgerMenuVisibilityChanged;
                if (subOnHamburgerMenuVisibilityChanged != null)
                {
                    subOnHamburgerMenuVisibilityChanged(false);
                }
            }
        }

        public MenuButton AddButton(string fullTitle)
        {
            return AddButton(fullTitle, (string)null);
        }

        public MenuButton AddButton(string fullTitle, string image)
        {
            return AddButton(fullTitle, XamarinFormsHelper.ResourceImage(image));
        }

        /// <summary>
        /// Add menu button with tree turctura.
        /// </summary>
        /// <returns>The button.</returns>
        /// <param name="fullTitle">Flie system like path to button with each part followed by /</param>
        /// <param name="image">Image.</param>
        public MenuButton AddButton(string fullTitle, ImageSource image)
        {
            // Full paths must be unique. A repeated path throws even if the earlier one was only
            // an intermediate created for a deeper path.
            if (mTreeButtons.ContainsKey(fullTitle))
            {
                throw new Exception("Button search tree already exist.");
            }
            string title = null;
            string parent = null;
            if (fullTitle.Contains("/"))
            {
                // Walks the path prefix by prefix. For "Settings/Audio/Volume" the prefixes are
                // "Settings", "Settings/Audio" and "Settings/Audio/Volume". Each missing prefix
                // except the last becomes a parent button, and parent ends as "Settings/Audio", so
                // the new button is titled "Volume".
                var trio = fullTitle.Split('/');
                string subPath = null;
                for (int i = 0; i < trio.Length; i++)
                {
                    if (i == 0)
                    {
                        subPath = trio[i];
                    }
                    else {
                        subPath += "/" + trio[i];
                    }

                    // An existing prefix is reused as the parent, so adding "Settings/Video" after
                    // the example above attaches to the same "Settings >" button.
                    if (mTreeButtons.ContainsKey(subPath))
                    {
                        parent = subPath;
                    }
                    else if (i < trio.Length - 1)
                    {
                        
                        // Intermediate buttons get a " >" suffix in their title. The first level
                        // is added to the top-level list, and deeper levels are added as children
                        // of the previous prefix.
                        var but = new MenuButton(trio[i] + " >");
                        mTreeButtons.Add(subPath, but);
                        if (parent == null)
                        {
                            this.AddView(but);
                        }
                        else
                        {
                            mTreeButtons[parent].AddButton(but);
                            but.Clicked += button_Clicked;
                        }
                        parent = subPath;
                    }
                }
                if (parent == null)
                {
                    throw new Exception("Parent for this menu button not found to attach to.");
                }
                title = trio[trio.Length - 1];


            }
            else
            {
                title = fullTitle;
            }
            var button = new MenuButton(title);
            if (image != null)
            {
                button.Image = image;
            }
            if (parent != null)
            {
                var parentBut = mTreeButtons[parent];
                // A button first added as a leaf, such as "Tools", gains " >" here when
                // "Tools/Clock" is added under it. The EndsWith check stops the suffix being
                // doubled.
                if (!parentBut.Title.EndsWith(">"))
                {
                    parentBut.Title += " >";
                }
                parentBut.AddButton(button);
                button.Clicked += button_Clicked;
            }
            else {
                this.AddView(button);
            }
            // Registered under the full path so a later, deeper path can use this button as its
            // parent.
            mTreeButtons.Add(fullTitle, button);
            return button;
        }

        /// <summary>
        /// Adds a button to the top level. It shows up in the list the next time Showing or Back
        /// rebuilds it.
        /// </summary>
        public void AddView(MenuButton button)
        {
            MenuButton.SetDefaultTextSize(button);
            mButtons.Add(button);
            button.Clicked += button_Clicked;
        }
        void button_Clicked(object sender, EventArgs e)
        {
            MenuButton button = sender as MenuButton;
            // Only buttons with children switch the panel. Leaf clicks do nothing here and are
            // left to the caller's own Clicked handlers.
            if (button.mSubButton.Count > 0)
            {
                AnimatePanelLeft(mContent, true, (done) =>
                {
                    // The list changes run after the fade-out, on the main thread, because they
                    // run from a task continuation.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Back is removed before the rebuild and appended after it, so it always
                        // sits below the submenu. The close button stays hidden while a submenu is
                        // open.
                        mContent.Children.Remove(mBack);
                        foreach (var child in this.mContent.Children)
                        {
                            child.IsVisible = false;
                        }
                        foreach (var but in button.mSubButton)
                        {
                            if (!mContent.Children.Contains(but))
                            {
                                mContent.Children.Add(but);
                            }
                            but.IsVisible = true;
                            AnimatePanelRight(mContent, false, (done2) =>
                            {
                               
                            });
                        }
                        mContent.Children.Add(mBack);
                        mBack.IsVisible = true;
                    });
                });
            }
        }

        void mBack_Clicked(object sender, EventArgs e)
        {
            // Back always returns to the top-level list, whatever depth the open submenu is at,
            // because it rebuilds from mButtons.
            AnimatePanelRight(mContent, true, (done) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    mContent.Children.Remove(mCloseMenu);
                    foreach (var child in this.mContent.Children)
                    {
                        child.IsVisible = false;
                    }
                    foreach (var but in mButtons)
                    {
                        if (!mContent.Children.Contains(but))
                        {
                            mContent.Children.Add(but);
                        }
                        but.IsVisible = true;
                    }
                    AnimatePanelLeft(mContent, false, (done2) =>
                    {

                    });
                    // The close button goes back to the end of the list, and mBack is left hidden
                    // among the children.
                    mContent.Children.Add(mCloseMenu);
                    mCloseMenu.IsVisible = true;
                });

            });
        }
    }
}
