/*
 * Bridges the CannedBytes MIDI library to the sound engine's port model. The constructor links one
 * library input port so that short messages it receives go to ShortData, which forwards them to
 * the engine. It also starts a GUI timer that calls RefreshMidiPorts every ten seconds. Each
 * refresh reads the system's input and output capabilities again and compares them with the last
 * snapshot. When the set of names and driver versions has changed, it rebuilds the engine-side
 * port lists, and each engine port takes its position in the capability collection as its id.
 * SetMidiPortIn opens that id on the library input port, and outgoing engine messages go to the
 * library output port at the message's port index.
 */
using System.Collections.Generic;

using CannedBytes.Midi;

using static SharpDepend.Manager;
using ValraVo.Misc;

using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;

namespace PrireNex_3_WindowsDesktop.SoundEngine
{
    /// <summary>
    /// Provides a 1:1 adapter to the Windows default midi device.
    /// </summary>
    public class MidiDeviceAdapter : MidiDeviceExtendedBase, IMidiDataReceiver
    {
        public override string Name { get { return "MIDI.NET"; } }

        /// <summary>
        /// Engine-side port descriptors, filled by AddMidiInPorts and AddMidiOutPorts; each port's
        /// id is its index in the capability collection it was built from.
        /// </summary>
        private List<SoundEngine3.MIDI.MidiInPort> m_availableMidiInPorts;
        private List<SoundEngine3.MIDI.MidiOutPort> m_availableMidiOutPorts;
        /// <summary>
        /// The single library input port; whichever device it has open reports into ShortData
        /// through its Successor link.
        /// </summary>
        private CannedBytes.Midi.MidiInPort m_midiIn;
        /// <summary>
        /// Library output ports, appended one per output capability; OnSendMidiMessages picks an
        /// entry by a message's port number, so an entry's position is what ties it to an engine
        /// output.
        /// </summary>
        private List<CannedBytes.Midi.MidiOutPort> m_midiOut;

        /// <summary>
        /// Capability snapshots from the previous refresh, null until the first one; they are
        /// compared with fresh collections to detect added, removed or changed devices.
        /// </summary>
        private MidiInPortCapsCollection mLastMidiInCaps;
        private MidiOutPortCapsCollection mLastMidiOutCaps;

        /// <summary>
        /// Initializes the <see cref="MidiDeviceAdapter"/> class.
        /// </summary>
        public MidiDeviceAdapter()
        {
            m_availableMidiInPorts = new List<SoundEngine3.MIDI.MidiInPort>(32);
            m_availableMidiOutPorts = new List<SoundEngine3.MIDI.MidiOutPort>(32);

            m_midiIn = new CannedBytes.Midi.MidiInPort();
            // Setting Successor to this routes incoming short messages into ShortData below.
            m_midiIn.Successor = this;

            m_midiOut = new List<CannedBytes.Midi.MidiOutPort>();

            SharpDepend.IGuiTimer timer = GUITimerManager.CreateTimer();
            // TimeSpan(0,0,10) is ten seconds, so device changes are picked up by the next tick
            // after they happen.
            timer.Interval = new System.TimeSpan(0,0,10);
            timer.Tick += Timer_Tick;

            timer.Start();
        }

        private void Timer_Tick()
        {
            RefreshMidiPorts();
        }

        /// <summary>
        /// Shorts the data. 
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="timestamp">The timestamp.</param>
        public void ShortData(int data, long timestamp)
        {
            // The packed int from the library is wrapped as is into MidiData, and the timestamp is
            // passed through unchanged.
            MidiData md = new MidiData(data);
            SoundEngineContext.ProcessShortData(md, timestamp);
        }

        /// <summary>
        /// Longs the data. 
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="timestamp">The timestamp.</param>
        public void LongData(MidiBufferStream buffer, long timestamp)
        {
        }

        /// <summary>
        /// Performs an update check of all available midi ports and sends
        /// updated ports.
        /// </summary>
        public void RefreshMidiPorts()
        {
            // A new collection reads the current device capabilities on every call.
            MidiInPortCapsCollection thisTimeMidiInCaps = new MidiInPortCapsCollection();
            // On the first run the snapshot is set to this same collection, so the comparison
            // below matches every entry against itself with equal counts and returns false, and
            // the ports are not added twice.
            if (mLastMidiInCaps == null)
            {
                mLastMidiInCaps = thisTimeMidiInCaps;
                AddMidiInPorts(thisTimeMidiInCaps);
            }
            // Rebuilds only when names or driver versions differ. For example, old A,B against new
            // A is a count change, and new A,C is a change because C is not found.
            if (ListChanged_MidiInPortCaps(thisTimeMidiInCaps, mLastMidiInCaps))
            {
                m_availableMidiInPorts.Clear();
                AddMidiInPorts(thisTimeMidiInCaps);
                mLastMidiInCaps = thisTimeMidiInCaps;
            }

            MidiOutPortCapsCollection thisTimeMidiOutCaps = new MidiOutPortCapsCollection();
            if (mLastMidiOutCaps == null)
            {
                mLastMidiOutCaps = thisTimeMidiOutCaps;
                AddMidiOutPorts(thisTimeMidiOutCaps);
            }
            if (ListChanged_MidiOutPortCaps(thisTimeMidiOutCaps, mLastMidiOutCaps))
            {
                m_availableMidiOutPorts.Clear();
                AddMidiOutPorts(thisTimeMidiOutCaps);
                mLastMidiOutCaps = thisTimeMidiOutCaps;
            }
        }

        private void AddMidiOutPorts(MidiOutPortCapsCollection midiOutCaps)
        {
            foreach (MidiOutPortCaps portCaps in midiOutCaps)
            {
                // IndexOf gives the port's position in the collection; it becomes the engine port
                // id and matches the position of the library output port appended below.
                int idx = midiOutCaps.IndexOf(portCaps);

                SoundEngine3.MIDI.MidiOutPort port = new SoundEngine3.MIDI.MidiOutPort(portCaps.Name, idx, this); // 1:1 their and here
                m_availableMidiOutPorts.Add(port);
                AddMidiOutput(port);

                // A library output port is created alongside each engine output so that their
                // indices line up for OnSendMidiMessages.
                CannedBytes.Midi.MidiOutPort bytePort = new CannedBytes.Midi.MidiOutPort();
                m_midiOut.Add(bytePort);
            }
        }

        private void AddMidiInPorts(MidiInPortCapsCollection midiInCaps)
        {
            foreach (MidiInPortCaps portCaps in midiInCaps)
            {
                // The position in the collection becomes the id that SetMidiPortIn later passes to
                // m_midiIn.Open.
                int idx = midiInCaps.IndexOf(portCaps);

                SoundEngine3.MIDI.MidiInPort port = new SoundEngine3.MIDI.MidiInPort(portCaps.Name, idx, this); // 1:1 their and here
                m_availableMidiInPorts.Add(port);
                AddMidiInput(port);
            }
        }

        /// <summary>
        /// Checks if the two given list are the same using the name and the driver version.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="withList">The with list.</param>
        /// <returns></returns>
        private bool ListChanged_MidiInPortCaps(System.Collections.IEnumerable list, System.Collections.IList withList)
        {
            // Counts the entries of the new list. An entry counts as present only if some old
            // entry has the same name and an equal driver version, and a missing entry returns
            // true at once. If every entry is found, a count difference still reports a change,
            // for example 2 entries all found against 3 old ones.
            int equalCount = 0;

            foreach (MidiInPortCaps portCaps in list)
            {
                equalCount++;
                bool found = false;

                foreach (MidiInPortCaps compCaps in withList)
                {
                    if (compCaps.Name.Equals(portCaps.Name))
                    {
                        long dvers = compCaps.DriverVersion;
                        if (dvers.Equals(portCaps.DriverVersion))
                            found = true;
                    }
                }

                if (!found)
                    return true;
            }
            if (equalCount != withList.Count)
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the two given list are the same using the name and the driver version.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="withList">The with list.</param>
        /// <returns></returns>
        private bool ListChanged_MidiOutPortCaps(System.Collections.IEnumerable list, System.Collections.IList withList)
        {
            // Same name and driver-version check as ListChanged_MidiInPortCaps, applied to output
            // capabilities.
            int equalCount = 0;

            foreach (MidiOutPortCaps portCaps in list)
            {
                equalCount++;
                bool found = false;

                foreach (MidiOutPortCaps compCaps in withList)
                {
                    if (compCaps.Name.Equals(portCaps.Name))
                    {
                        long dvers = compCaps.DriverVersion;
                        if (dvers.Equals(portCaps.DriverVersion))
                            found = true;
                    }
                }

                if (!found)
                    return true;
            }
            if (equalCount != withList.Count)
                return true;
            return false;
        }

        /// <summary>
        /// Midis the port in.
        /// </summary>
        /// <param name="port">The port.</param>
        public override void SetMidiPortIn(SoundEngine3.MIDI.MidiInPort port)
        {
            // A null port means deselect, so the input is closed if it is open.
            if (port == null && m_midiIn != null && m_midiIn.IsOpen)
            {
                m_midiIn.Close();
            }

            if (port != null)
            {
                // Reopens only when a different device id is requested; asking for the current id
                // falls through to the warning below.
                if (m_midiIn.PortId != (int)port.PortId)
                {
                    if (m_midiIn.IsOpen)
                    {
                        // close
                        m_midiIn.Close();
                    }
                    // Polls every 10 ms until the library reports the port closed, so Open is only
                    // called once the previous device has closed.
                    while (m_midiIn.IsOpen)
                    {
                        ThreadManager.Sleep(10);
                        // sleep until closed.
                    }
                    try
                    {
                        // Open binds the device by its capability index, and Start begins
                        // delivering incoming messages to ShortData.
                        m_midiIn.Open((int)port.PortId);
                        m_midiIn.Start();
                    }
                    catch (System.Exception exc)
                    {
                        // Failures from Open or Start are logged rather than rethrown, so the
                        // caller continues.
                        SoundEngine3.Debug.Log.Error(this, "Midi in port '" + port.PortId + "' unable to start: " + exc.Message);
                    }
                    SoundEngine3.Debug.Log.Debug(this, "Midi in port '" + port.PortId + "' started.");
                    return;
                }
                SoundEngine3.Debug.Log.Warning(this, "Midi in port '" + port.PortId + "' is already open. Ignore to open it again.");
            }
        }

        public override SoundEngine3.MIDI.Meta.MidiPortStatus GetMidiInPortStatus()
        {
            // Reports Closed when there is no library input port; otherwise the library status is
            // converted by numeric value to the engine enum.
            SoundEngine3.MIDI.Meta.MidiPortStatus status = SoundEngine3.MIDI.Meta.MidiPortStatus.Closed;
            if (m_midiIn != null)
            {
                status = (SoundEngine3.MIDI.Meta.MidiPortStatus)m_midiIn.Status;
            }
            return status;
        }

        public override void Dispose()
        {
            // Releases the input port, then closes and disposes every library output port, before
            // the base class disposes.
            m_midiIn.Dispose();
            foreach (CannedBytes.Midi.MidiOutPort port in m_midiOut)
            {
                port.Close();
                port.Dispose();
            }
            m_midiOut.Clear();
            base.Dispose();
        }

        protected override void OnSendMidiMessages(TimeMessage message)
        {
            // The message's port number indexes m_midiOut directly, and the packed short-message
            // int is sent on that library port.
            m_midiOut[(int)message.Port].ShortData(message.Message.MidiData.Data);
        }
    }
}
