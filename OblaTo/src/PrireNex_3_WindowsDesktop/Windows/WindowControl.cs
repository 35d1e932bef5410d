using System;
using System.Windows;
using System.Windows.Controls;
using RaltaTo.Core.DspHost;
using SharpDepend;
using ValraVo.WindowsManager;

namespace PrireNex_3_WindowsDesktop.Windows
{
    /// <summary>
    /// A dialog window of parameter controls under a header, with the buttons DialogButtons asks
    /// for. Each button reports its result to the callback, then closes the window.
    /// </summary>
    class WindowControl : Window, IWindowControl
    {
        private readonly DialogResultCallback mCallback;
        private readonly StackPanel mControls;
        private readonly TextBlock mHeader;

        public WindowControl(DialogButtons buttons, DialogResultCallback callback)
        {
            mCallback = callback;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 300;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only a window that has been shown can own another.
            Window mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
            if (mainWindow != null && mainWindow != this && mainWindow.IsVisible)
                Owner = mainWindow;

            DockPanel layout = new DockPanel { Margin = new Thickness(8) };
            mHeader = new TextBlock { FontSize = 16, Margin = new Thickness(0, 0, 0, 8) };
            DockPanel.SetDock(mHeader, Dock.Top);
            layout.Children.Add(mHeader);

            StackPanel buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(buttonRow, Dock.Bottom);
            layout.Children.Add(buttonRow);

            mControls = new StackPanel();
            layout.Children.Add(mControls);
            Content = layout;

            // Only OK, YesNo and OKCancel get buttons; any other value throws while the window is
            // being built.
            switch (buttons)
            {
                case DialogButtons.OK:
                    buttonRow.Children.Add(CreateButton("OK", DialogButtonResult.OK));
                    break;
                case DialogButtons.YesNo:
                    buttonRow.Children.Add(CreateButton("Yes", DialogButtonResult.Yes));
                    buttonRow.Children.Add(CreateButton("No", DialogButtonResult.No));
                    break;
                case DialogButtons.OKCancel:
                    buttonRow.Children.Add(CreateButton("OK", DialogButtonResult.OK));
                    buttonRow.Children.Add(CreateButton("Cancel", DialogButtonResult.Cancel));
                    break;
                default:
                    throw new NotImplementedException(buttons.ToString());
            }
        }

        private Button CreateButton(string text, DialogButtonResult result)
        {
            Button button = new Button { Content = text, MinWidth = 90, Margin = new Thickness(4, 0, 4, 0) };
            // The callback may be null; it runs before the window closes, with no parameter.
            button.Click += (sender, e) =>
            {
                mCallback?.Invoke(result, null);
                Close();
            };
            return button;
        }

        /// <summary>
        /// Setting the header updates the window title and the header text together.
        /// </summary>
        public string Header
        {
            get { return Title; }
            set
            {
                Title = value;
                mHeader.Text = value;
            }
        }

        public void OnControlAdded(IParameterControl control)
        {
            // Controls must be WPF elements; anything else throws InvalidCastException.
            mControls.Children.Add((UIElement)control);
        }

        public void OnControlRemoved(IParameterControl control)
        {
            mControls.Children.Remove((UIElement)control);
        }

        public void OnControlsCleared()
        {
            mControls.Children.Clear();
        }
    }
}
