/*
 * Plugin entry for the benchmark DSP: GetDspPluginInfo supplies its descriptor, and CreateDsp
 * builds a BenchmarkDsp bound to the given context and that descriptor.
 */
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.Utils;
using DefaultDspPluginsLib.Synthesizers;
using SoundEngine3.AudioProcessing.Generators;
using DefaultDspPluginsLib;
using SoundEngine3.MIDI.Meta;

namespace DefaultDspPluginsLib.Synthesizers
{
    /// <summary>
    /// Registers the hidden benchmark plugin. Its name is "_Benchmark" and its type is Synthesizer.
    /// </summary>
    public class LayerDescription : RaltaTo.DspPlugins.IDspPlugin
    {
        public BaseDspPluginInstance CreateDsp(RaltaTo.Core.RaltaToContext context, DspPluginInfo info)
        {
            // Returns a new instance on each call; this class keeps no state between calls.
            return new BenchmarkDsp(context, info);
        }

        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("_Benchmark", DspType.Synthesizer, true);
        }
    }
}
