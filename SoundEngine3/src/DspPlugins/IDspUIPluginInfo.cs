/*
 * Pairs a DSP plugin type with its user interface type.
 */
using System;

namespace SoundEngine3.DspPlugins
{
    public interface IDspUIPluginInfo
    {
        Type Dsp { get; }
        Type UI { get; }
    }
}
