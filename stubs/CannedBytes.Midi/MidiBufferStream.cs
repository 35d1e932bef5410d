// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
    /// <summary>
    /// The buffer of a system exclusive message.
    /// </summary>
    public class MidiBufferStream : System.IO.MemoryStream
    {
    }
}
