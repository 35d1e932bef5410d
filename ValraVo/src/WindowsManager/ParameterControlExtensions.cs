/*
 * Turns plugin parameter descriptions into UI controls through the application's control factory,
 * picking the control kind from each parameter's runtime type, and adds them to a window in the
 * order the enumerable yields them.
 */
using System.Collections.Generic;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.DspHost;
using ValraVo.WindowsManager.Windows;
namespace ValraVo.WindowsManager
{
    public static class ParameterControlExtensions
    {
        public static void AddParameters(this IWindowControl window, IEnumerable<SoundEngine3.DspPlugins.Meta.ParameterProperties> parameters, IValraVoApplication application, SharpDepend.Datatypes.BitVector8 arguments)
        {
            foreach (SoundEngine3.DspPlugins.Meta.ParameterProperties parameter in parameters)
            {
                IParameterControl control = CreateMatchedParameterControl(parameter, application, arguments);
                // Each control goes to the window as soon as it is built, and nothing is kept
                // here.
                window.OnControlAdded(control);
            }
        }
        public static IParameterControl CreateMatchedParameterControl(this SoundEngine3.DspPlugins.Meta.ParameterProperties parameter, IValraVoApplication application, SharpDepend.Datatypes.BitVector8 arguments)
        {
            // Enum parameters become comboboxes and button parameters become buttons, and anything
            // else becomes a listbox item. The checks run in this order, so a parameter that
            // implements IEnumParameter gets a combobox even if it is also a ButtonParameter.
            if (parameter is IEnumParameter)
                return application.Core.ControlFactory.CreateControl(ParameterControl.ParameterCombobox, parameter, application, arguments);
            else if (parameter is ButtonParameter)
                return application.Core.ControlFactory.CreateControl(ParameterControl.ParameterButton, parameter, application, arguments);
            else
                return application.Core.ControlFactory.CreateControl(ParameterControl.ParameterListboxItem, parameter, application, arguments);
        }
    }
}
