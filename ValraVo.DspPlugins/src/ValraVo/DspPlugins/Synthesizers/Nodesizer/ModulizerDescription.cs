/*
 * Plugin entry point: reports a synthesizer named "Modulizer", and each CreateDsp call builds a
 * new Modulizer from the given context and info.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    public class ModulizerDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            DspPluginInfo info = new DspPluginInfo("Modulizer", DspType.Synthesizer);
            return info;
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Modulizer(context, info);
        }
    }
}
