/*
 * Wraps a ZButton so that each click flips a checked state, shown through the button's Highlight,
 * and re-raises the button's touch and click events with the toggle as sender. Group adds
 * radio-style behavior: buttons registered under the same name share a static list, and after any
 * of them is clicked the others are unchecked and only the clicked one has LockClick set.
 * OnClickedChanged then reports the group name.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public class ZToggleButton : ContentView
    {
        static Dictionary<string, List<ZToggleButton>> sGroups = new Dictionary<string, List<ZToggleButton>>();
        static Dictionary<ZToggleButton, string> sGroupsMap = new Dictionary<ZToggleButton, string>();

        ZButton mButton;
        bool mIsChecked;

        public event EventHandler TouchDown;
        public event EventHandler TouchUp;
        public event EventHandler Clicked;

        public static event Action<string> OnClickedChanged;
        public static void Group(string group, ZToggleButton button)
        {
            // A button can join only one group; a second call for the same button throws from
            // Dictionary.Add.
            sGroupsMap.Add(button, group);
            if (!sGroups.ContainsKey(group))
                sGroups[group] = new List<ZToggleButton>();
            sGroups[group].Add(button);

            // This handler runs from mButton_Clicked, after IsChecked has already been flipped for
            // the clicked button.
            button.Clicked += button_Clicked;
        }

        static void button_Clicked(object sender, EventArgs e)
        {
            string group = sGroupsMap[(ZToggleButton)sender];
            foreach (var i in sGroups[group])
                if (i != sender)
                {
                    i.IsChecked = false;
                    i.BaseButton.LockClick = false;
                }
                else
                    i.BaseButton.LockClick = true;

            OnClickedChanged?.Invoke(group);
        }

        public ZToggleButton()
        {
            mButton = new ZButton();
            Content = mButton;
            BackgroundColor = GlobalColors.ButtonColor;
            mButton.Clicked += mButton_Clicked ;
            mButton.TouchDown += MButton_TouchDown;
            mButton.TouchUp += MButton_TouchUp;
            Padding = 0;
        }

        private void MButton_TouchDown(object sender, EventArgs e)
        {
            TouchDown?.Invoke(this, EventArgs.Empty);
        }
        private void MButton_TouchUp(object sender, EventArgs e)
        {
            TouchUp?.Invoke(this, EventArgs.Empty);
        }

        void mButton_Clicked(object sender, EventArgs e)
        {
            IsChecked = !mIsChecked;
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public bool IsChecked
        {
            get
            {
                return mIsChecked;
            }
            set
            {
                // Setting this raises no event, so the group handler can uncheck buttons without
                // setting off further clicks.
                mIsChecked = value;
                mButton.Highlight = value;
            }
        }

        public ZButton BaseButton
        {
            get
            {
                return mButton;
            }
        }


        public View Tag
        {
            get;
            set;
        }
    }
}
