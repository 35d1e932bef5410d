/*
 * Turns a ParameterControl kind into a concrete list-item control for one plugin parameter, and
 * creates navigation-backed dialog windows for callers that only hold IControlFactory.
 * CreateControl casts the BitVector8 flags to whichever description type the chosen control's
 * constructor takes. The file-list item ignores the flags. CreateWindow shows the window before
 * returning it.
 */
using System;
using RaltaTo.Core.DspHost;
using RaltaTo.Controls.Sub.ListItems;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.Utils;
using SharpDepend.Datatypes;
using ValraVo.Misc;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using PrireNex_3;


namespace RaltaTo.Classes
{
    class ControlFactory : IControlFactory
    {


        #region IControlFactory
        public IParameterControl CreateControl(ParameterControl parameterControl, ParameterProperties parameter, IValraVoApplication application, BitVector8 parameters)
        {
            switch (parameterControl)
            {
                case (ParameterControl.ParameterFileListboxItem):
                    {
                        return new ParameterFileListboxItem(parameter, application);
                    }
                case (ParameterControl.ParameterListboxItem):
                    {
                        return new ParameterListboxItem(application, parameter, (ParameterListboxItemDescription)parameters);
                    }
                case ParameterControl.ParameterCombobox:
                    {
                        return new ParameterComboboxListboxItem(application, parameter, (RaltaTo.Controls.Sub.ListItems.ParameterComboboxListboxItemDescription)parameters);
                    }
                default:
                    // Unmapped kinds throw, with the enum name as the message.
                    throw new NotImplementedException(parameterControl.ToString());
            }

        }
        public IWindowControl CreateWindow(SharpDepend.DialogButtons buttons, SharpDepend.DialogResultCallback callback)
        {
            // The window is bound to the navigator held by App.Instance and is already pushed when
            // the caller receives it.
            RaltaTo.Windows.WindowControl windowControl = new Windows.WindowControl(App.Instance.Navigator, buttons, callback);
            windowControl.Show();
            return windowControl;
        }
        #endregion
    }
}
