/*
 * Mouse press delegate carrying the position and a pointer id, and returning a bool to whoever
 * raised it.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate bool EventOnMousePressedAction(Object sender, double x, double y, int id);
}
