/*
 * Registers the Modulizer as an effect plugin: GetDspPluginInfo describes it by name and type, and
 * each CreateDsp call builds a new ModulizerEffect.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Effects
{
    public class ModulizerEffectDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Modulizer", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new ModulizerEffect(context, info);
        }
    }
}
