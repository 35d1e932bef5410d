// Stand-in for CannedBytes.Midi's ports (not served): ports that keep their state but reach no
// device.
using System;

namespace CannedBytes.Midi
{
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
