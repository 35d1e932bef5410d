/*
 * Describes MIDI ports as a name plus an opaque port identifier. The input and output variants
 * also record the device manager that owns them, which MidiHandler calls to attach an input or
 * send output. ToString returns the name for display.
 */
using SoundEngine3.Internal;

namespace SoundEngine3.MIDI
{
    public class MidiInPort : MidiPort, IPlugin<BaseMidiDevices>
    {
        public MidiInPort(string name, object portId, BaseMidiDevices pluginOwner)
            : base(name, portId)
        {
            PluginOwner = pluginOwner;
        }
        public BaseMidiDevices PluginOwner { get; internal set; }

        /// <summary>
        /// Ports hold no resources of their own here, so Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class MidiOutPort : MidiPort, IPlugin<BaseMidiDevices>
    {
        public MidiOutPort(string name, object portId, BaseMidiDevices pluginOwner)
            : base(name, portId)
        {
            PluginOwner = pluginOwner;
        }
        public BaseMidiDevices PluginOwner { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class MidiPort
    {
        public MidiPort(string name, object portId)
        {
            Name = name;
            PortId = portId;
        }

        public string Name { get; private set; }
        public object PortId { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
