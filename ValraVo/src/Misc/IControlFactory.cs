/*
 * Factory for two things. It builds a parameter control of a chosen kind for a parameter and the
 * application, with extra BitVector8 flags. It also builds dialog windows with the given buttons
 * and a result callback.
 */
using ValraVo.ApplicationInterface;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Core.DspHost;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.WindowsManager;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Misc
{
	public interface IControlFactory
	{
		IParameterControl CreateControl(
			ParameterControl parameterControl, 
			ParameterProperties parameter, 
			IValraVoApplication application,
            BitVector8 parameters);
        IWindowControl CreateWindow(DialogButtons buttons, DialogResultCallback callback);
	}
}
