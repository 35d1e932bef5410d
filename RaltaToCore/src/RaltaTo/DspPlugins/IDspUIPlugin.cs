/*
 * UI factory contract: it describes itself and creates a UI adapter for an existing DSP instance.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;

namespace RaltaTo.DspPlugins
{
    public interface IDspUIPlugin
    {
        IDspUIPluginInfo GetDspUIPluginInfo();
        BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp);
    }
}
