/*
 * Registers the FreeEqualizer effect: GetDspPluginInfo labels it as an effect, and CreateDsp
 * builds a FreeEqualizer from the given context and info.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace DefaultDspPluginsLib.Effects
{
    public class FreeEqualizerDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("FreeEqualizer", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new FreeEqualizer(context, info);
        }
    }
}
