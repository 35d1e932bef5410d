/*
 * Editor registration for the sampler synthesizer. GetDspUIPluginInfo pairs SamplerSynth with
 * SamplerSynthUI. CreateDspUI returns a new SamplerSynthUI on each call and does not use the
 * context or DSP instance it is given.
 */
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.DspPlugins;
using SoundEngine3.DspPlugins;
using ValraVo.Graphics.Components;
using SoundEngine3.SequenceContent;
using static SharpDepend.Manager;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.DspPlugins.Synthesizers
{
    public class SamplerSynthUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<SamplerSynth, SamplerSynthUI>();
        }

        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new SamplerSynthUI();
        }
    }
}
