// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    public abstract class MidiPort : IDisposable
    {
        public int PortId { get; private set; } = -1;
        public MidiPortStatus Status { get; protected set; } = MidiPortStatus.Closed;
        public bool IsOpen { get { return (Status & MidiPortStatus.Open) != 0; } }

        public void Open(int portId)
        {
            PortId = portId;
            Status = MidiPortStatus.Open;
        }

        public void Close()
        {
            PortId = -1;
            Status = MidiPortStatus.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
