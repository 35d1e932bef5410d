using SoundEngine3.DspPlugins;
using Raltato.Core;

namespace Raltato.DspPlugins
{
    /// <summary>
    /// Factory entry point. It describes a plugin and creates DSP instances for a context.
    /// </summary>
    public interface IDspPlugin
    {
        DspPluginInfo GetDspPluginInfo();
        BaseDspPluginInstance CreateDsp(RaltatoContext context, DspPluginInfo info);
    }
}
