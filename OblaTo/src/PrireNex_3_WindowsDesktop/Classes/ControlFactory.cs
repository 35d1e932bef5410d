/*
 * Turns each ParameterControl kind into the desktop WPF control that shows it, and builds dialog
 * windows. CreateControl covers four kinds and throws NotSupportedException naming any other. The
 * file list item is the only one that also gets the application.
 */
using System;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.DspHost;
using ValraVo;
using ValraVo.Misc;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace PrireNex_3_WindowsDesktop.Classes
{
  class ControlFactory : IControlFactory
  {
    public IParameterControl CreateControl(ParameterControl parameterControl, ParameterProperties parameter, IValraVoApplication application, BitVector8 parameters)
    {
      switch (parameterControl)
      {
        case ParameterControl.ParameterFileListboxItem:
          return new OblaTo.Controls.Sub.ParameterFileListboxItem(parameter, application);
        case ParameterControl.ParameterListboxItem:
          return new OblaTo.Controls.Sub.ParameterListboxItem(parameter);
        case ParameterControl.ParameterCombobox:
          return new OblaTo.Controls.Sub.ParameterComboboxListboxItem(parameter);
        case ParameterControl.ParameterButton:
          return new Controls.Sub.ListItems.ParameterButtonListboxItem(parameter);
      }

      throw new NotSupportedException(parameterControl.ToString());
    }

    public IWindowControl CreateWindow(DialogButtons buttons, DialogResultCallback callback)
    {
      var window = new Windows.WindowControl(buttons, callback);
      // The window is shown before it is returned, so the caller fills a dialog that is already on
      // screen.
      window.Show();

      return window;
    }
  }
}
