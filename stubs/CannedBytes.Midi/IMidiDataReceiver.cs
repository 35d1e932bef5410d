// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    /// <summary>
    /// Receives the messages of an input port.
    /// </summary>
    public interface IMidiDataReceiver
    {
        void ShortData(int data, long timestamp);
        void LongData(MidiBufferStream buffer, long timestamp);
    }
}
