/*
 * Wraps a ZButton in a ContentView so it can serve as a menu row: the inner button's text, image
 * and font size are exposed as properties, and its clicks are re-raised with the MenuButton as
 * sender. Child buttons added through AddButton form the submenu tree that HamburgerMenu walks.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;


namespace RaltaTo.Classes.Primitives
{
    public class MenuButton : ContentView
    {
        ZButton mButton;
        /// <summary>
        /// Children of this button. HamburgerMenu opens a submenu only when this list is non-empty.
        /// </summary>
        internal List<MenuButton> mSubButton;
        public double FontSize { get { return mButton.FontSize; } set { mButton.FontSize = value; } }
        public ImageSource Image { get { return mButton.Image; } set { mButton.Image = value; } }
        public string Title { get { return mButton.Text; } set { mButton.Text = value; } }
        public event EventHandler Clicked;
        public object Tag { get; internal set; }

        public MenuButton(string title)
        {
            this.mSubButton = new List<MenuButton>();
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            mButton = new ZButton();
            mButton.BackgroundColor = HamburgerMenu.ROW_COLOR;
            mButton.Text = title;
            mButton.Clicked += MButton_Clicked;
            this.Content = mButton;
            mButton.SetImageToLeft();
            this.BackgroundColor = mButton.BackgroundColor;
        }

        /// <summary>
        /// Re-raises the click with this wrapper as sender, which HamburgerMenu relies on when it
        /// casts sender to MenuButton.
        /// </summary>
        void MButton_Clicked(object sender, EventArgs e)
        {
            var subEvent = Clicked;
            if (subEvent != null)
            {
                subEvent(this, e);
            }
        }

        /// <summary>
        /// Applies the default size, then rejects the same instance added twice. Distinct buttons
        /// with equal titles are allowed.
        /// </summary>
        public MenuButton AddButton(MenuButton button)
        {
            SetDefaultTextSize(button);
            if (mSubButton.Contains(button))
            {
                throw new Exception("Sub button already exist.");
            }
            mSubButton.Add(button);
            return button;
        }

        /// <summary>
        /// Gives every menu row a scaled height of 60 and font size of 15.
        /// </summary>
        internal static void SetDefaultTextSize(MenuButton button)
        {
            button.HeightRequest = XExt.XSize(60.0);
            button.FontSize = XExt.XSize(15.0);
        }
    }

}
