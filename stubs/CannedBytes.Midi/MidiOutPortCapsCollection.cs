// Stand-in for CannedBytes.Midi's device lists (not served): no MIDI device is listed.
using System.Collections.ObjectModel;

namespace CannedBytes.Midi
{
    public class MidiOutPortCapsCollection : Collection<MidiOutPortCaps>
    {
    }
}
