/*
 * Pairs the Sidechaining processor with SidechainingUI. GetDspUIPluginInfo reports the type pair,
 * and CreateDspUI returns a new SidechainingUI on each call. Neither the context nor the processor
 * instance passed in is used.
 */
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core;
using RaltaTo.DspPlugins;
using ValraVo.DspHost;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Classes;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public class SidechainingUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<Sidechaining, SidechainingUI>();
        }

        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new SidechainingUI();
        }
    }
}
