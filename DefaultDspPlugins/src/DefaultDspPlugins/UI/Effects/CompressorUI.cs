/*
 * Pairs the Compressor processor with a GUI adapter. GetDspUIPluginInfo reports the processor and
 * UI type pair, and CreateDspUI returns a new CompressorUI on each call without using the context
 * or processor instance it receives. CompressorUI adds nothing to GuiDspPlugin.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using ValraVo.Graphics.Components;
using ValraVo.DspPlugins;
using ValraVo.Graphics.GUI;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Classes;
using RaltaTo.DspPlugins;
using RaltaTo.Core;
using ValraVo.TrackArea.Events;
using ValraVo.TrackArea;
using ValraVo.Commands.BuiltInCommands;
using SoundEngine3.SequenceContent;
using DefaultDspPlugins.Effects;

namespace DefaultDspPlugins.UI.Effects
{
    /// <summary>
    /// Registers the Compressor processor with CompressorUI.
    /// </summary>
    public class CompressorUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<DefaultDspPlugins.Effects.Compressor, CompressorUI>();
        }

        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new CompressorUI();
        }
    }

    internal class CompressorUI : GuiDspPlugin
    {
        /// <summary>
        /// This only forwards to the base class, so all behaviour on attaching a processor comes
        /// from GuiDspPlugin.
        /// </summary>
        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
            base.OnSetDspPlugin(dsp);
        }
    }
}
