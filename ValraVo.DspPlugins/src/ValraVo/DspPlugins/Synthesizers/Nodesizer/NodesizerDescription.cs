/*
 * Registers a synthesizer plugin named "Nodesizer", marked Obsolete, whose instances are Modulizer
 * objects, the same type ModulizerDescription builds.
 */
using System;
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    [Obsolete]
    public class NodesizerDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            DspPluginInfo info = new DspPluginInfo("Nodesizer", DspType.Synthesizer, true);
            return info;
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // Both descriptions share this constructor, so either registered name yields a
            // Modulizer built from its own info.
            return new Modulizer(context, info);
        }
    }
}
