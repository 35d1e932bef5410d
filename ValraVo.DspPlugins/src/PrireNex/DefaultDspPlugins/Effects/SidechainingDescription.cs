using SoundEngine3.DspPlugins;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;

using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.DspPlugins;

namespace PrireNex.DefaultDspPlugins.Effects
{
    /// <summary>
    /// Represents an effects description class, which is used to provide information to PrireNex about the plugin: name, type, etc.
    /// </summary>
    public class SidechainingDescription : IDspPlugin
    {
        /// <summary>
        /// Returns a DSP plugin info, which is used to initialize a DSP plugin instance for a specific audio object.
        /// </summary>
        /// <returns>DSP plugin info.</returns>
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Side chaining", DspType.Effect);
        }

        /// <summary>
        /// Creates a new instance of specified DSP plugin.
        /// </summary>
        /// <param name="context">Application context.</param>
        /// <param name="info">DSP plugin info.</param>
        /// <returns>Created DSP plugin instance.</returns>
        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // Each call builds a new Sidechaining instance for the given context and info.
            return new Sidechaining(context, info);
        }
    }
}
