// Stand-in for CannedBytes.Midi's device lists (not served): no MIDI device is listed.
using System.Collections.ObjectModel;

namespace CannedBytes.Midi
{
    public class MidiOutPortCaps
    {
        public string Name { get; set; }
        public long DriverVersion { get; set; }
    }
}
