/*
 * Touch move delegate carrying the sender, the position and a pointer id.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.Touch.Events
{
	public delegate void EventOnTouchMove
        (Object sender, double x, double y, int id);
}
