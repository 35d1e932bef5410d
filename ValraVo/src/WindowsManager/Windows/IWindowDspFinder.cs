/*
 * DSP finder window that is given the callback receiving the selected DSP.
 */
using System;
using SoundEngine3.DspPlugins;

namespace ValraVo.WindowsManager.Windows
{
	public interface IWindowDspFinder
		: IWindowContent
	{
		void SetSelectedDspCallback(Action<DspPluginInfo> callback);
	}
}
