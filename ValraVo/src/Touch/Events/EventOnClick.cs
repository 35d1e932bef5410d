/*
 * Click delegate carrying the sender, the x and y position and a pointer id.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.Touch.Events
{
	public delegate void EventOnClick
        (Object sender, double x, double y, int id);
}
