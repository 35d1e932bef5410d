// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    public class MidiInPort : MidiPort
    {
        public IMidiDataReceiver Successor { get; set; }

        public void Start()
        {
            if (IsOpen)
                Status = MidiPortStatus.Open | MidiPortStatus.Started;
        }
    }
}
