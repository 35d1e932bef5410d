using RaltaTo.Core;
using RaltaTo.DspPlugins;
using SoundEngine3.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers
{
    /// <summary>
    /// Pairs the AudioSample engine with AudioSampleUI. Each call makes a new editor.
    /// </summary>
    public class AudioSampleUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<AudioSample, AudioSampleUI>();
        }

        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new AudioSampleUI();
        }
    }
}
