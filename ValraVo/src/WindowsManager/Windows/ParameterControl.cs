/*
 * Kinds of parameter control that IControlFactory.CreateControl can build.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.WindowsManager.Windows
{
    public enum ParameterControl
    {
        ParameterFileListboxItem,
        ParameterListboxItem,
        ParameterCombobox,
        ParameterButton
    }
}
