/*
 * Resize delegate carrying the sender and the new width and height as floats.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnResizing(Object sender, float newWidth, float newHeight);
}
