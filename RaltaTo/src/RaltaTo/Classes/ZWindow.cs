/*
 * Base page for windows pushed onto a Xamarin.Forms navigation stack, tracking whether it is open
 * so Close pops only while open. Show pushes the page and clears IsClosed. Navigator_Pushed and
 * Navigator_Popped are the hooks for stack changes: they forward to the content's OnShown with
 * Parameter and to WindowsBase.Close.
 */
using Xamarin.Forms;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using System;
using System.Runtime.CompilerServices;

namespace RaltaTo.Classes
{
    /// <summary>
    /// Each new window must inherit this.
    /// </summary>
    public class ZWindow : ContentPage
    {
        private NavigationPage mNavigator;

        internal IWindowBase WindowsBase { get; set; }
        internal object Parameter { get; set; }
        internal IWindowContent WindowContent { get; set; }

        internal bool IsClosed { get; private set; }

        public ZWindow(NavigationPage navigator)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Starts closed, so Close before Show does nothing.
            IsClosed = true;


            if (navigator == null)
                throw new ArgumentNullException("navigator");
            this.mNavigator = navigator;
        }

        internal void Navigator_Popped()
        {
            IsClosed = true;
            // WindowsBase has to be assigned before the page is popped.
            this.WindowsBase.Close();
        }

        internal void Navigator_Pushed()
        {
            if (this.WindowContent != null)
                this.WindowContent.OnShown(this.Parameter);
        }

        internal void Show()
        {
            IsClosed = false;
            mNavigator.PushAsync(this);
        }

        internal void Close()
        {
            if (IsClosed)
                return;
            // Set before popping so a repeated Close returns early instead of popping another
            // page.
            IsClosed = true;
            mNavigator.PopAsync();
        }
    }
}
