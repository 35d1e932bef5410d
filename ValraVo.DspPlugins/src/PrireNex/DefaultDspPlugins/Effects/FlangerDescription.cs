/*
 * Registers an effect named "Flanger"; CreateDsp constructs a Flanger from the given context and
 * plugin info.
 */
using DefaultDspPluginsLib;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.DspPlugins;
using RaltaTo.Core.Utils;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public class FlangerDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Flanger", DspType.Effect);
        }

        /// <summary>
        /// A fresh instance is built on each call.
        /// </summary>
        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Flanger(context, info);
        }
    }
}
