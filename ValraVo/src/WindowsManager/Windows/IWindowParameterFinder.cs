/*
 * Parameter finder window and control container. Its Title is redeclared with a setter and hides
 * the getter-only Title from IWindowContent.
 */
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using System;
using RaltaTo.Core.DspHost;
using RaltaTo.Core.Utils;
using ValraVo.Misc;

namespace ValraVo.WindowsManager.Windows
{
	public interface IWindowParameterFinder
        : IWindowContent
        , IControlContainer
        , IViewer<WindowParameterFinderController>
	{
		String Title { get; set; }
	}
}
