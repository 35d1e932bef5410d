using System.Windows;
using System.Windows.Controls;

namespace SharpDepend.WPF.Controls.Windows
{
    /// <summary>
    /// A modal box asking for one line of text: the label above the text box Input, OK and
    /// Cancel below. ShowDialog returns true for OK; the caller (DialogManager.Input) reads
    /// Input.Text and calls the callback itself.
    /// </summary>
    public class InputDialog : Window
    {
        public TextBox Input { get; private set; }

        public InputDialog(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only a window that has been shown can own another.
            Window mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
            if (mainWindow != null && mainWindow != this && mainWindow.IsVisible)
                Owner = mainWindow;

            Input = new TextBox { Text = defaultInput ?? string.Empty, MinWidth = 300, Margin = new Thickness(0, 4, 0, 8) };
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            ok.Click += (sender, e) => DialogResult = true;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = label });
            panel.Children.Add(Input);
            panel.Children.Add(buttons);
            Content = panel;

            Loaded += (sender, e) => { Input.Focus(); Input.SelectAll(); };
        }
    }
}
