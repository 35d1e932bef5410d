/*
 * Builds a dialog page with three parts: a header label, a middle stack that holds parameter
 * controls, and a bottom row of buttons chosen from a DialogButtons value. Each button reports its
 * result through the optional callback and then closes the window. The host adds, removes and
 * clears controls in the middle stack through the IWindowControl methods. Setting Header updates
 * both the window title and the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Classes.Primitives;
using SharpDepend;
using RaltaTo.Classes;

namespace RaltaTo.Windows
{
    class WindowControl : ZWindow, IWindowControl
    {
        DialogButtons buttons;
        DialogResultCallback callback;
        /// <summary>
        /// Middle row of the grid; it receives the views passed to OnControlAdded and is emptied by
        /// OnControlsCleared.
        /// </summary>
        StackLayout mContainern;
        StackLayout mButtons;
        ZLabel mHeader;

        public WindowControl(NavigationPage naviagor, DialogButtons buttons, DialogResultCallback callback) : base(naviagor)
        {
            this.buttons = buttons;
            this.callback = callback;
            Padding = new Thickness(0, 20, 0, 20); // A bit of extra padding cus if there is no padding when closing the keyboard. The whole controls are deleted from view.
            // Normally its not required but for some reason i chose to include it anyway.

            ////////////////////////
            // Layouting
            ////////////////////////

            Grid grid = new Grid() { Padding = new Thickness(0, 20, 0, 20) };
            grid.BackgroundColor = GlobalColors.ZGlobalGridColor2;
            // The header row and the button row each have a fixed height of 50 scaled units. The
            // middle row is star-sized, so it takes whatever height remains for the controls.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50d.XSize()) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50d.XSize()) });
            Content = grid;

            mHeader = new ZLabel();
            Grid.SetRow(mHeader, 0);
            grid.Children.Add(mHeader);


            mContainern = new StackLayout();
            Grid.SetRow(mContainern, 1);
            grid.Children.Add(mContainern);

            mButtons = new StackLayout();
            // Centres the button row horizontally without letting it expand to the full width.
            mButtons.HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false);
            mButtons.Orientation = StackOrientation.Horizontal;
            Grid.SetRow(mButtons, 2);
            grid.Children.Add(mButtons);

            // Only OK, YesNo and OKCancel build buttons. Any other value reaches the default case
            // and throws, so the window can't be created with it.
            switch (buttons)
            {
                case DialogButtons.OK:
                    {
                        var OK = CreateButton();
                        OK.BackgroundColor = GlobalColors.GreenButtonColor;
                        OK.Text = "OK";
                        OK.Clicked += Ok_Click;
                        mButtons.Children.Add(OK);
                        break;
                    }

                case DialogButtons.YesNo:
                    {
                        // The affirmative button is coloured green, while the No and Cancel
                        // buttons keep the ZButton default background.
                        var Yes = CreateButton();
                        Yes.Text = "Yes";
                        Yes.BackgroundColor = GlobalColors.GreenButtonColor;
                        Yes.Clicked += Yes_Click;
                        mButtons.Children.Add(Yes);

                        var No = CreateButton();
                        No.Text = "No";
                        No.Clicked += No_Click;
                        mButtons.Children.Add(No);
                        break;
                    }

                case DialogButtons.OKCancel:
                    {
                        var OK = CreateButton();
                        OK.Text = "OK";
                        OK.BackgroundColor = GlobalColors.GreenButtonColor;
                        OK.Clicked += Ok_Click;
                        mButtons.Children.Add(OK);

                        var Cancel = CreateButton();
                        Cancel.Text = "Cancel";
                        Cancel.Clicked += Cancel_Click;
                        mButtons.Children.Add(Cancel);
                        break;
                    }

                default: throw new NotImplementedException(buttons.ToString());
            }

        }

        /// <summary>
        /// Every dialog button gets the same width of 120 scaled units.
        /// </summary>
        static ZButton CreateButton()
        {
            return new ZButton()
            {
                WidthRequest = 120d.XSize()
            };
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // The callback runs before Close and receives null as its second argument. If no
            // callback was given, the button only closes the window.
            callback?.Invoke(DialogButtonResult.Cancel, null);
            Close();
        }

        private void No_Click(object sender, EventArgs e)
        {
            callback?.Invoke(DialogButtonResult.No, null);
            Close();
        }

        private void Yes_Click(object sender, EventArgs e)
        {
            callback?.Invoke(DialogButtonResult.Yes, null);
            Close();
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            callback?.Invoke(DialogButtonResult.OK, null);
            Close();
        }

        public string Header
        {
            // Reads back the window title, which matches the label only when the value was set
            // through Header.
            get { return this.Title; }
            set
            {
                this.Title = value;
                mHeader.Text = value;
            }
        }

        public void OnControlAdded(RaltaTo.Core.DspHost.IParameterControl control)
        {
            // The control must be a Xamarin.Forms View, because the cast throws
            // InvalidCastException for anything else.
            mContainern.Children.Add((Xamarin.Forms.View)control);
        }

        public void OnControlRemoved(RaltaTo.Core.DspHost.IParameterControl control)
        {
            mContainern.Children.Remove((View)control);
        }

        public void OnControlsCleared()
        {
            mContainern.Children.Clear();
        }

        /// <summary>
        /// Explicit interface implementation: setting Title through IWindowControl changes only the
        /// window title and leaves the header label unchanged.
        /// </summary>
        string IWindowControl.Title
        {
            get { return base.Title; }
            set { base.Title = value; }
        }
    }
}
