/*
 * Defines a contract for min-max value controls that can be bound to a DSP plugin parameter.
 */
using ValraVo.Graphics.Components;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspHost;
using ValraVo.Graphics.Components.Interfaces;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls
{
    public interface IDspControl : IMinMaxValueControl
    {
        /// <summary>
        /// Binds the control to one parameter, together with the undo-redo plugin instance given as
        /// controlledBy and a module.
        /// </summary>
        void SetParameter(ParameterProperties parameter, UndoRedoDspPluginInstance controlledBy, BaseModule customModule);
    }
}
