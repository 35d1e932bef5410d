using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers
{
    /// <summary>
    /// Factory the host uses to describe and create the AudioSample plugin; the program finds it
    /// by the name "AudioSample".
    /// </summary>
    public class AudioSampleDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("AudioSample", DspType.Synthesizer);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new AudioSample(context, info);
        }
    }
}
