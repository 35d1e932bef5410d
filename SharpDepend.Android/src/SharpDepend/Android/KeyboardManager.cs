using System;

namespace SharpDepend.Android
{
    /// <summary>
    /// A phone has no hardware keyboard: no key is held and no key press is reported. Text is
    /// typed on the virtual keyboard, into the input box of SharpDepend's dialog manager.
    /// </summary>
    internal class KeyboardManager : IKeyboardManager
    {
        public event KeyPressedEvent OnKeyPressed;

        public bool IsKeyDown(Key key)
        {
            return false;
        }

        /// <summary>
        /// done gets the text when the input box is confirmed.
        /// </summary>
        public void ShowVirtualKeyboard(string title, string description, string text, Action<string> done)
        {
            SharpDepend.Manager.DialogManager.Input(description, title, text, (ok, input, parameter) =>
            {
                if (ok)
                    done(input);
            }, null);
        }
    }
}
