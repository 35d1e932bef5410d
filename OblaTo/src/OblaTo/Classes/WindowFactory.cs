/*
 * Builds fixed-size tool windows that show the given content inside a ZWindow owned by another WPF
 * window. Closing such a window only hides it and raises its hiding notification, so the same
 * instance can be shown again.
 */
using System;
using OblaTo.Windows;
using ValraVo;

namespace OblaTo.Classes
{
    public static class WindowFactory
    {
        public static ZWindow GetToolWindow(string header, object content, IValraVoWindow onwer)
        {
            if (header == null) throw new ArgumentNullException("header");
            if (content == null) throw new ArgumentNullException("content");
            if (onwer == null) throw new ArgumentNullException("onwer");
            // The owner arrives as IValraVoWindow but is assigned to the WPF Owner property, so it
            // must also be a WPF Window; this check fails before the cast would.
            if (!(onwer is System.Windows.Window)) throw new ArgumentException("onwer parameter is not an instance of Window (WPF).");

            var zwindow = new ZWindow
            {
                Title = header,
                Owner = (System.Windows.Window)onwer,
                SizeToContent = System.Windows.SizeToContent.Manual,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Topmost = false,
                ShowInTaskbar = true,
                ZContent =
                {
                    Content = content
                }
            };

            zwindow.Closing += window_Closing;
            return zwindow;
        }

        private static void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window alive, so it is hidden instead and RaiseOnHiding tells
            // listeners.
            e.Cancel = true;
            ((System.Windows.Window)sender).Visibility = System.Windows.Visibility.Hidden;
            ((ZWindow)sender).RaiseOnHiding();
        }
    }
}
