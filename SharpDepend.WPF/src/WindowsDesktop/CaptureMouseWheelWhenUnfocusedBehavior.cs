using System.Windows;
using System.Windows.Forms.Integration;

namespace SharpDepend.WindowsDesktop
{
    /// <summary>
    /// A WinForms control hosted in WPF gets the mouse wheel only while it has the keyboard focus.
    /// With IsEnabled set on a WindowsFormsHost, its child takes the focus when the pointer enters
    /// it, so the wheel reaches it without a click first.
    /// </summary>
    public static class CaptureMouseWheelWhenUnfocusedBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(CaptureMouseWheelWhenUnfocusedBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsFormsHost host = d as WindowsFormsHost;
            if (host == null || !(bool)e.NewValue)
                return;
            host.ChildChanged += (sender, args) => Hook(host);
            Hook(host);
        }

        private static void Hook(WindowsFormsHost host)
        {
            System.Windows.Forms.Control child = host.Child;
            if (child != null)
            {
                child.MouseEnter += (sender, args) =>
                {
                    if (GetIsEnabled(host) && host.Child == child)
                        child.Focus();
                };
            }
        }
    }
}
