/*
 * Represents one window as a ContentPage on a NavigationPage stack. Show pushes the page once and
 * Close pops it once, with IsClosed keeping the two apart. OnAppearing and OnDisappearing keep a
 * static count of visible windows, raise OnFirstWindowShow when it reaches 1 and OnLastWindowHide
 * when it reaches 0, and forward to the content's OnShown and OnClose. A removal that Close did
 * not start is routed to the owning window's Close.
 */
using System;
using SharpDepend.Architecture.Windows;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms.Architecture.Windows
{
    public class ZWindow<TApplication> : ContentPage
    {
        internal IWindowBase<TApplication> WindowsBase { get; set; }
        internal Object Parameter { get; set; }
        internal IBaseWindowContent<TApplication> WindowContent { get; set; }

        public static event Action OnFirstWindowShow;
        public static event Action OnLastWindowHide;

        NavigationPage mNavigator;

         public ZWindow(NavigationPage navigator)
        {
            // Hides the navigation bar because BaseWindow draws its own title bar and Back button.
            NavigationPage.SetHasNavigationBar(this, false);
            // A new window counts as closed, so BaseWindow.IsOpen is false until the first Show.
            IsClosed = true;
            if(navigator == null)
                throw new ArgumentNullException("navigator");
            mNavigator = navigator;
        }

        /// <summary>
        /// The field is static in a generic class, so each TApplication type has its own count
        /// shared by all of its windows.
        /// </summary>
        static int mWindowShowCount = 0;
        internal bool IsClosed { get; private set; }

        internal void Show()
        {
            IsClosed = false;
            mNavigator.PushAsync(this);
        }

        protected override void OnAppearing()
        {
            IsClosed = false;
            base.OnAppearing();
            mWindowShowCount++;
            if (mWindowShowCount == 1)
            {
                if (OnFirstWindowShow != null)
                    OnFirstWindowShow();
            }

            WindowContent.OnShown(Parameter);
        }

        protected override void OnDisappearing()
        {
            mWindowShowCount--;
            if (mWindowShowCount == 0)
            {
                if (OnLastWindowHide != null)
                    OnLastWindowHide();
            }
            // If Close already set IsClosed, the pop came from code, so the window's close
            // handlers are not run again. A page pushed on top leaves the window open.
            if (!IsClosed)
            {
                if (mNavigator.CurrentPage != this) return;
                IsClosed = true;

                // Close on the owner calls back into Close here, which returns at once because
                // IsClosed is already set, so only the owner's OnClosing fires.
                WindowsBase.Close();
            }
            // This is skipped when the early return above ran, so a window that is only covered
            // does not get OnClose.
            WindowContent.OnClose();
        }

        internal void Close()
        {
            // Prevents a second PopAsync when the owner's Close follows a pop already in progress.
            if (IsClosed) return;

            IsClosed = true;
            mNavigator.PopAsync();
        }
    }
}
