/*
 * Kinds of DSP plugin: synthesizer, effect, virtual or none.
 */
namespace SoundEngine3.DspPlugins
{
    public enum DspType
    {
        Synthesizer,
        Effect,
        None,
        Virtual,
    }
}
