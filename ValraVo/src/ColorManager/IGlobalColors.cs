/*
 * Lets a caller assign a colour to a named entry among the global colours.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.ColorManager
{
	public interface IGlobalColors
	{
		void SetColor(String colorName, Color color);
	}
}
