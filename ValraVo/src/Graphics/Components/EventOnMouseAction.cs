/*
 * Mouse action delegate carrying the sender, the x and y position and a pointer id.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnMouseAction(Object sender, double x, double y, int id);
}
