/*
 * Wraps an Entry in a grid inside a ContentView, adjusts its padding on WinPhone and its font size
 * on Android, and exposes its text, text color and TextChanged.
 */
using System;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    class ZEntry : ContentView
    {
        Entry mEntry = new Entry();
        /// <summary>
        /// Handlers attach straight to the inner Entry, so they receive the Entry rather than this
        /// wrapper as sender.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add
            {
                mEntry.TextChanged += value;
            }

            remove
            {
                mEntry.TextChanged -= value;
            }
        }

        public ZEntry()
        {
            mEntry = new Entry();
            var grid = new Grid();
            grid.Children.Add(mEntry);
            Content = grid;
            if(Device.OS == TargetPlatform.WinPhone)
            {
                // Negative padding lets the entry reach 10 units past the grid's left and right
                // edges and 12 units past its top and bottom.
                grid.Padding = new Thickness(-10,-12,-10,-12);
                mEntry.TranslationY = 0;
            }else if(Device.OS == TargetPlatform.Android)
            {
                // 25 scaled by XSize gives 15 on Android.
                mEntry.FontSize = XExt.XSize(25);
            }
            mEntry.BackgroundColor = GlobalColors.ZGlobalGridColor;
        }

        public string Text
        {
            get { return mEntry.Text; }
            set
            {
                mEntry.Text = value;
            }
        }

        public Xamarin.Forms.Color TextColor
        {
            get
            {
                return mEntry.TextColor;
            }
            set
            {
                mEntry.TextColor = value;
            }
        }
    }
}
