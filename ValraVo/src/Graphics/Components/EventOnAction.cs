/*
 * Delegate for a plain action raised by a sender, with no further arguments.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnAction(Object sender);
}
