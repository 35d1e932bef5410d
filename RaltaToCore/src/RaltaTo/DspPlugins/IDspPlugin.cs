/*
 * Plugin factory contract: it describes its DSP through DspPluginInfo and creates instances for a
 * context.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;

namespace RaltaTo.DspPlugins
{
    public interface IDspPlugin
    {
        DspPluginInfo GetDspPluginInfo();
        BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info);
    }
}
