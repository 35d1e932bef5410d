/*
 * Tracks the MIDI input and output ports a derived device class reports, and notifies listeners as
 * ports are added or removed. Derived classes call the protected add and remove methods when a
 * port appears or disappears. Each one updates its list while holding a lock on this instance,
 * then raises the matching event outside the lock. A handler subscribed to either "added" event is
 * also called at once for every port already in the list, so a late subscriber never misses
 * earlier ports. Sending messages, choosing the input port and disposal are left to the derived
 * class.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.Internal;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.Debug;

namespace SoundEngine3.MIDI
{
    public abstract class BaseMidiDevices : InternalManagerLazy, SoundEngine3.Internal.IPuginOwner , IDisposable
    {
        /// <summary>
        /// Holds the last message ReportError logged, so a repeat of the same message can be
        /// recognised and skipped.
        /// </summary>
        private string mMidiOutLastErrorMessage = string.Empty;

        private List<MidiInPort> mAvailableMidiInPorts;
        private List<MidiOutPort> mAvailableMidiOutPorts;

        public abstract string Name { get; }
        public abstract void SetMidiPortIn(MidiInPort port);
        public abstract MidiPortStatus GetMidiInPortStatus();
        public MidiHandler MidiDevicesPluginCollectionManager { get; internal set; }
        public BaseMidiDevices()
        {
            mAvailableMidiInPorts = new List<MidiInPort>();
            mAvailableMidiOutPorts = new List<MidiOutPort>();
        }

        /// <summary>
        /// Private backing delegate for the public MidiInPortAdded event, whose custom add accessor
        /// needs direct access to it.
        /// </summary>
        private event MidiDevice<MidiInPort> mMidiInPortAdded;
        public event MidiDevice<MidiInPort> MidiInPortAdded
        {
            // Subscribes the handler, then replays every port already in the list to that handler
            // alone, inside the lock. For example, with two ports known, a new subscriber is
            // called twice before add returns.
            add
            {
                mMidiInPortAdded += value;

                lock (this)
                {
                    for (int i = 0; i < mAvailableMidiInPorts.Count; i++)
                    {
                        value(this, mAvailableMidiInPorts[i]);
                    }
                }
            }
            remove
            {
                mMidiInPortAdded -= value;
            }
        }
        public event MidiDevice<MidiInPort> MidiInPortRemoved;

        private event MidiDevice<MidiOutPort> mMidiOutPortAdded;
        public event MidiDevice<MidiOutPort> MidiOutPortAdded
        {
            add
            {
                mMidiOutPortAdded += value;

                lock (this)
                {
                    for (int i = 0; i < mAvailableMidiOutPorts.Count; i++)
                    {
                        value(this, mAvailableMidiOutPorts[i]);
                    }
                }
            }
            remove
            {
                mMidiOutPortAdded -= value;
            }
        }
        public event MidiDevice<MidiOutPort> MidiOutPortRemoved;

        /// <summary>
        /// Returns the backing list itself, so later additions and removals show through this
        /// enumerable.
        /// </summary>
        public IEnumerable<MidiInPort> AvailableMidiInPorts
        {
            get
            {
                return mAvailableMidiInPorts;
            }
        }
        public IEnumerable<MidiOutPort> AvailableMidiOutPorts
        {
            get
            {
                return mAvailableMidiOutPorts;
            }
        }

        /// <summary>
        /// List.Contains uses equality, so adding a port equal to one already listed throws and no
        /// event is raised. The event is raised only after the lock is released.
        /// </summary>
        protected void AddMidiInput(MidiInPort port)
        {

            lock (this)
            {
                if (mAvailableMidiInPorts.Contains(port))
                    throw new Exception("Midi in port already exist.");

                mAvailableMidiInPorts.Add(port);
            }

            if (mMidiInPortAdded != null)
            {
                mMidiInPortAdded(this, port);
            }

        }
        protected void AddMidiOutput(MidiOutPort port)
        {

            lock (this)
            {
                if (mAvailableMidiOutPorts.Contains(port))
                    throw new Exception("Midi out port already exist.");

                mAvailableMidiOutPorts.Add(port);
            }

            if (mMidiOutPortAdded != null)
                mMidiOutPortAdded(this, port);

        }

        /// <summary>
        /// Throws when the port is not listed, so removing the same port twice fails on the second
        /// call.
        /// </summary>
        protected void RemoveMidiInput(MidiInPort port)
        {

            lock (this)
            {
                if (!mAvailableMidiInPorts.Contains(port))
                    throw new Exception("Midi in port do not exist, can not remove.");

                mAvailableMidiInPorts.Remove(port);
            }

            if (MidiInPortRemoved != null)
                MidiInPortRemoved(this, port);

        }
        protected void RemoveMidiOutput(MidiOutPort port)
        {

            lock (this)
            {
                if (!mAvailableMidiOutPorts.Contains(port))
                    throw new Exception("Midi out port do not exist, can not remove.");

                mAvailableMidiOutPorts.Remove(port);
            }

            if (MidiOutPortRemoved != null)
                MidiOutPortRemoved(this, port);

        }


        protected abstract void OnSendMidiMessages(TimeMessage message);
        /// <summary>
        /// Pairs a MIDI message with a port number and a buffer time value; this is the unit handed
        /// to OnSendMidiMessages.
        /// </summary>
        public class TimeMessage
        {
            public MidiMessage Message;
            public int Port;
            public double BufferTime;

            public TimeMessage(MidiMessage message, int port, double bufferTime)
            {
                this.Message = message;
                this.Port = port;
                this.BufferTime = bufferTime;
            }
        }

        /// <summary>
        /// Only the single most recent message is remembered, so only back-to-back repeats are
        /// dropped. The sequence A, A, B, A logs A, B, A.
        /// </summary>
        public void ReportError(Exception error)
        {
            if (mMidiOutLastErrorMessage.Equals(error.Message))
            {
                return;
            }

            Log.Error(this, error.Message);
            mMidiOutLastErrorMessage = error.Message;
        }

        public abstract void Dispose();

        public abstract void SendMidiMessages(List<MidiMessage> messages, int port);
    }
}
