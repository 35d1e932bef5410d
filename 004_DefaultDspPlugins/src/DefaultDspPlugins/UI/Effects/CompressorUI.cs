using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using ValraVo.Graphics.Components;
using ValraVo.DspPlugins;
using ValraVo.Graphics.GUI;
using DefaultDspPlugins.UI.Common.GUI;
using UISlider = DefaultDspPlugins.UI.Common.GUI.VerticalSlider;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Classes;
using RaltaTo.Helpers;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.MathElementLayout;
using RaltaTo.DspPlugins;
using RaltaTo.Core;
using RaltaTo.Core.Managers.PopupMenuManager;
using RaltaTo.Core.Managers;
using ValraVo.TrackArea.Events;
using ValraVo.TrackArea;
using ValraVo.Commands.BuiltInCommands;
using SoundEngine3.SequenceContent;
using PrireNex.Core.InternalEvents;
using SoundEngine3.Misc;
using DefaultDspPlugins.Effects;
using ValraVo.DspPlugins.Effects.Compressor;

namespace DefaultDspPlugins.UI.Effects
{
    /// <summary>
    /// Despite the class name this registers the Compressor processor with CompressorUI; it is a
    /// different type from the sidechain description because the namespace differs.
    /// </summary>
    public class SidechainingDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<DefaultDspPlugins.Effects.Compressor, CompressorUI>();
        }

        /// <summary>
        /// Returns a new CompressorUI each call; context and dsp are not used.
        /// </summary>
        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new CompressorUI();
        }
    }

    /// <summary>
    /// Compressor panel with no components of its own; OnSetDspPlugin keeps no reference to the
    /// plugin.
    /// </summary>
    internal class CompressorUI : GuiDspPlugin
    {
        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
          
        }
    }
}
