/*
 * Describes the Layer plugin to the host as a synthesizer named "Layer" and builds it on request.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers
{
    public class LayerDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Layer", DspType.Synthesizer);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // Each call makes a separate Layer from the given context and info.
            return new Layer(context, info);
        }
    }
}
