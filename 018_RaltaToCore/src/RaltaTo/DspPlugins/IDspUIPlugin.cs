using SoundEngine3.DspPlugins;
using Raltato.Core;

namespace Raltato.DspPlugins
{
    /// <summary>
    /// Factory entry point that creates the UI adapter for an existing DSP instance.
    /// </summary>
    public interface IDspUIPlugin
    {
        IDspUIPluginInfo GetDspUIPluginInfo();
        BaseDspUIPluginAdapter CreateDspUI(RaltatoContext context, BaseDspPluginInstance dsp);
    }
}
