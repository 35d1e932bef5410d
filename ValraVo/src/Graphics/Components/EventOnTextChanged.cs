/*
 * Delegate carrying the new text after a text change.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnTextChanged(String text);
}
