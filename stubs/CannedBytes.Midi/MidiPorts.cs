// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    [Flags]
    public enum MidiPortStatus
    {
        None = 0,
        Closed = 1,
        Open = 2,
        Started = 4,
        Stopped = 8,
        Paused = 16,
        Reset = 32,
        Pending = 256,
    }

    /// <summary>
    /// Receives the messages of an input port.
    /// </summary>
    public interface IMidiDataReceiver
    {
        void ShortData(int data, long timestamp);
        void LongData(MidiBufferStream buffer, long timestamp);
    }

    /// <summary>
    /// The buffer of a system exclusive message.
    /// </summary>
    public class MidiBufferStream : System.IO.MemoryStream
    {
    }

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

    public class MidiInPort : MidiPort
    {
        public IMidiDataReceiver Successor { get; set; }

        public void Start()
        {
            if (IsOpen)
                Status = MidiPortStatus.Open | MidiPortStatus.Started;
        }
    }

    public class MidiOutPort : MidiPort
    {
        /// <summary>
        /// No device is behind the port, so the message goes nowhere.
        /// </summary>
        public void ShortData(int data)
        {
        }
    }
}
