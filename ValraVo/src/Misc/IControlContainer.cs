/*
 * Container that is told when parameter controls are added or removed, or when all of them are
 * cleared at once.
 */
using RaltaTo.Core.DspHost;
using ValraVo.ApplicationInterface;
using SoundEngine3.DspPlugins;
using ValraVo.WindowsManager.Windows;
using SharpDepend.Datatypes;


namespace ValraVo.Misc
{
	public interface IControlContainer
	{
		void OnControlAdded(IParameterControl control);
		void OnControlRemoved(IParameterControl control);
		void OnControlsCleared();
	}
}
