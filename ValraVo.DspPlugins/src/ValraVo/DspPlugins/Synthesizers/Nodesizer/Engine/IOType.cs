/*
 * Kinds of signal a module port carries: audio, MIDI, waveform, or either audio or waveform.
 */
namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    public enum IOType
    {
        Audio,
        Midi,
        Waveform,
        AudioOrWaveform,
    }
}
