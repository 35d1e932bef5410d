/*
 * Describes the MidiTerminal plugin to the host as a synthesizer named "MidiTerminal" and creates
 * it from the context and info.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using RaltaTo.DspPlugins;

namespace ValraVo.DspPlugins.Synthesizers
{
    public class MidiTerminalDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("MidiTerminal", DspType.Synthesizer);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // A new instance is made on every call and never reused.
            return new MidiTerminal(context, info);
        }
    }
}
