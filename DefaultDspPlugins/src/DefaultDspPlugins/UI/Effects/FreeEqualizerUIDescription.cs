/*
 * Registers FreeEqualizer with FreeEqualizerUI. GetDspUIPluginInfo names the processor and UI
 * pair, and CreateDspUI builds a new FreeEqualizerUI on each call without using the context or
 * processor instance passed in.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.DspPlugins;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Classes;
using ValraVo.Graphics.Components;
using DefaultDspPluginsLib.Effects;
using ValraVo.Graphics.GUI;

namespace DefaultDspPlugins.UI.Effects
{
    internal class FreeEqualizerUIDescription : IDspUIPlugin
    {
        public BaseDspUIPluginAdapter CreateDspUI(RaltaTo.Core.RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new FreeEqualizerUI();
        }

        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<FreeEqualizer, FreeEqualizerUI>();
        }
    }
}
