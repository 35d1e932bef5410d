/*
 * Delegate that, given a DSP plugin instance, returns a host window for it.
 */
using SoundEngine3.DspPlugins;

namespace ValraVo.DspPlugins
{
    public delegate BaseDspPluginInstanceHostWindow EventHostWindowShow(
        BaseDspPluginInstance dspPluginInstance);
}
