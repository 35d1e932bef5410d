/*
 * Delegate carrying the sender and the new double value.
 */
using System;

namespace ValraVo.Graphics.Components.Interfaces
{
	public delegate void EventOnValueChanged(Object sender, double value);
}
