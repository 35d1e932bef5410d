/*
 * Key state queries, a key-press event with key, character and modifier, and a virtual keyboard
 * whose text arrives through done.
 */
using System;

namespace SharpDepend
{
    public delegate void KeyPressedEvent(Key pressedKey, char pressedKeyChar, Key modifier);

    public interface IKeyboardManager
    {
        bool IsKeyDown(Key key);
        event KeyPressedEvent OnKeyPressed;
        void ShowVirtualKeyboard(string title, string description, string text, Action<string> done);
    }
}
