/*
 * Control container for dialog windows, with a settable header and title.
 */
using System;
using ValraVo.ApplicationInterface;
using ValraVo.Misc;


namespace ValraVo.WindowsManager
{
	public interface IWindowControl
		: IControlContainer
	{
		String Header { get; set; }
		String Title { get; set; }
	}
}
