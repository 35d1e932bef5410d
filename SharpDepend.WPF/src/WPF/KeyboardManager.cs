using System;
using System.Windows;
using System.Windows.Input;
using SharpDepend.WPF.Controls.Windows;

namespace SharpDepend.WPF
{
    /// <summary>
    /// Keyboard state through WPF's Keyboard; OnKeyPressed is raised for each character typed in
    /// any window that no text field has taken. A typed character carries no command modifier
    /// (Ctrl and Alt combinations give no text), so the modifier is always Key.None.
    /// </summary>
    internal class KeyboardManager : IKeyboardManager
    {
        public event KeyPressedEvent OnKeyPressed;

        public KeyboardManager()
        {
            EventManager.RegisterClassHandler(typeof(Window), UIElement.TextInputEvent, new TextCompositionEventHandler(Window_TextInput));
        }

        private void Window_TextInput(object sender, TextCompositionEventArgs e)
        {
            KeyPressedEvent onKeyPressed = OnKeyPressed;
            if (onKeyPressed == null)
                return;
            foreach (char ch in e.Text)
            {
                Key key;
                if (!Enum.TryParse(char.ToUpperInvariant(ch).ToString(), out key))
                    key = Key.None;
                onKeyPressed(key, ch, Key.None);
            }
        }

        /// <summary>
        /// Each SharpDepend key is the WPF key of the same name.
        /// </summary>
        public bool IsKeyDown(Key key)
        {
            System.Windows.Input.Key wpfKey;
            if (key == Key.None || !Enum.TryParse(key.ToString(), out wpfKey))
                return false;
            return Keyboard.IsKeyDown(wpfKey);
        }

        /// <summary>
        /// A desktop has a real keyboard: the text is asked for in an input box, and done gets it
        /// when the box is confirmed.
        /// </summary>
        public void ShowVirtualKeyboard(string title, string description, string text, Action<string> done)
        {
            InputDialog input = new InputDialog(description, title, text, null, null);
            if (input.ShowDialog() == true)
                done(input.Input.Text);
        }
    }
}
