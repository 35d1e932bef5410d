/*
 * Abstract base for a window that shows a DSP plugin instance's user interface. It registers
 * itself with InstanceCounter and requires a non-null plugin instance, which is fixed at
 * construction. Subclasses provide showing, closing and the close notification.
 */
using SoundEngine3.AudioProcessing;
using SoundEngine3.Debug;
using System;

namespace SoundEngine3.DspPlugins
{
    public abstract class BaseDspPluginInstanceHostWindow : BaseDspUIPluginAdapter
    {
        InstanceCounter ICOUNTER;
        /// <summary> The underlaying native window instance that holds the settings and implementation. </summary>
        public BaseDspPluginInstance DspPluginInstance { get; private set; }

        public BaseDspPluginInstanceHostWindow(BaseDspPluginInstance dspPluginInstance)
        {
            ICOUNTER = new InstanceCounter(this);
            if (dspPluginInstance == null) throw new ArgumentNullException("dspPluginInstance");
            DspPluginInstance = dspPluginInstance;
        }

        public abstract event EventHandler OnClosed;
        public abstract void Show();
        public abstract void Close();
    }
}
