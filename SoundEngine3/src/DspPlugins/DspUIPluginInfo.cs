/*
 * Pairs a DSP instance type with its UI adapter type, captured as Type objects from the
 * constrained generic arguments.
 */
using System;

namespace SoundEngine3.DspPlugins
{
    public sealed class DspUIPluginInfo<TDsp, TUI> : IDspUIPluginInfo where TDsp : BaseDspPluginInstance where TUI : BaseDspUIPluginAdapter
    {
        public DspUIPluginInfo()
        {
            Dsp = typeof (TDsp);
            UI = typeof (TUI);
        }

        public Type Dsp { get; private set; }
        public Type UI { get; private set; }
    }
}
