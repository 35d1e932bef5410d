using System;

namespace SoundEngine3.DspPlugins
{
    /// <summary> Represents a platform specific implementation of a DSP plugin host interface. Type 'T' specified a value for the plugin user interface data type. </summary>
    public abstract class PlatformSpecificDspPluginInstanceHostWindow<T> : BaseDspPluginInstanceHostWindow where T : class
    {
        /// <summary> The underlaying UI element that is holding the DSP plugin host window data. </summary>
        public T DspPluginHostWindow { get; private set; }

        /// <summary>
        /// Both the native UI element and the plugin instance are required. A null plugin is
        /// rejected by the base constructor first.
        /// </summary>
        public PlatformSpecificDspPluginInstanceHostWindow(T dspPluginHostWindow, BaseDspPluginInstance dspPluginInstance) : base(dspPluginInstance)
        {
            if (dspPluginHostWindow == null) throw new ArgumentNullException("dspPluginHostWindow");
            DspPluginHostWindow = dspPluginHostWindow;
        }
    }
}
