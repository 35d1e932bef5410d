/*
 * Gathers the MIDI input and output ports reported by registered device managers, keeps lists of
 * the ports currently available and picks one input port as the active device. AddPluginManager
 * subscribes to a manager's port added and removed events. Those handlers update the lists and
 * re-raise the events to this class's own subscribers. An input becomes active automatically when
 * it is the first one to appear, or when it matches a manager and device pair requested through
 * SetPluginDeviceWhenAvailable. ProcessShortData turns incoming short messages into note
 * callbacks, and SendMidiMessages routes outgoing messages to an output port chosen by list index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.Internal;

namespace SoundEngine3.MIDI
{
    public class MidiHandler : InternalManager,
        IPluginCollectionManager<BaseMidiDevices, MidiInPort>,
        System.IDisposable
    {
        public MidiInPort CurrentDevice
        {
            get { return mCurrentDevice; }
        }


#region IPluginManagerCommon<MidiInPort> Members
        public IEnumerable<MidiInPort> Plugins
        {
            get { return this.AvailableMidiInPorts; }
        }
        public IEnumerable<BaseMidiDevices> Managers
        {
            get { return mAllPluginManagers; }
        }
#endregion

        public event MidiNoteEvent OnMidiKeyboardNotePressed;


        public event MidiDevice<MidiInPort> MidiInPortAdded;
        /// <summary>
        /// A pending request for a port by manager name and device name. The default struct has
        /// both names null, which matches no real names.
        /// </summary>
        private struct PluginDeviceDesc
        {
            public string Manager { get; set; }
            public string Device { get; set; }
        }

        private MidiInPort mCurrentDevice;
        private List<BaseMidiDevices> mAllPluginManagers;
        private List<MidiInPort> mCurrentAvailableInputDevices;
        private List<MidiOutPort> mCurrentAvailableOutputDevices;
        private PluginDeviceDesc mSetWhenAvailable;
        /// <summary>
        /// The request is recorded first, then ports that are already listed are checked. If
        /// several match, each one is selected in turn and the last match stays current. The
        /// request is cleared only when a matching port later arrives through
        /// PluginManager_MidiInPortAdded.
        /// </summary>
        public void SetPluginDeviceWhenAvailable(string manager, string device)
        {
            this.mSetWhenAvailable = new PluginDeviceDesc()
            {
                Manager = manager,
                Device = device
            };
            for (var i = 0; i < this.mCurrentAvailableInputDevices.Count; i++)
            {
                var midiInPort = this.mCurrentAvailableInputDevices[i];
                if (midiInPort.PluginOwner.Name == manager && midiInPort.Name == device)
                {
                    this.SetPluginDevice(midiInPort);
                }
            }
        }

        public event MidiDevice<MidiInPort> MidiInPortRemoved;

        public event MidiDevice<MidiOutPort> MidiOutPortAdded;

        public event MidiDevice<MidiOutPort> MidiOutPortRemoved;

        public MidiHandler(SoundEngineContext soundengine) 
        : base(soundengine)
        {
            this.mAllPluginManagers = new List<BaseMidiDevices>();
            this.mCurrentAvailableInputDevices = new List<MidiInPort>();
            this.mCurrentAvailableOutputDevices = new List<MidiOutPort>();
        }

        public void AddPluginManager(BaseMidiDevices pluginManager)
        {
            // Each manager may be registered once; a second registration throws.
            if (this.mAllPluginManagers.Contains(pluginManager))
            {
                throw new Exception("BaseDspPluginManager already added.");
            }
            this.mAllPluginManagers.Add(pluginManager);
            pluginManager.MidiInPortAdded += this.PluginManager_MidiInPortAdded;
            pluginManager.MidiInPortRemoved += this.PluginManager_MidiInPortRemoved;
            pluginManager.MidiOutPortAdded += this.PluginManager_MidiOutPortAdded;
            pluginManager.MidiOutPortRemoved += this.PluginManager_MidiOutPortRemoved;
            // After subscribing, the manager is given the engine context and a back-reference to
            // this handler.
            pluginManager.SetSoundEngineLazy(this.SoundEngineContext);
            pluginManager.MidiDevicesPluginCollectionManager = this;
        }

        private void PluginManager_MidiInPortAdded(BaseMidiDevices sender, MidiInPort midiPort)
        {
            // A repeated report of the same port is ignored, so the port is not listed twice and
            // the event is not raised twice.
            if (this.mCurrentAvailableInputDevices.Contains(midiPort))
            {
                return;
            }

            this.mCurrentAvailableInputDevices.Add(midiPort);

            this.MidiInPortAdded?.Invoke(sender, midiPort);

            // When no input is active and this is the only listed input, it is selected
            // automatically.
            if (this.mCurrentDevice == null && this.mCurrentAvailableInputDevices.Count == 1)
            {
                this.SetPluginDevice(midiPort);
            }

            // This one-shot match fires when a port named in SetPluginDeviceWhenAvailable shows
            // up. The request is then cleared so a later arrival under the same names is not
            // selected again.
            if (this.mSetWhenAvailable.Manager == sender.Name
                &&
                this.mSetWhenAvailable.Device == midiPort.Name)
            {
                this.SetPluginDevice(midiPort);
                this.mSetWhenAvailable.Manager = null;
                this.mSetWhenAvailable.Device = null;
            }
        }
        /// <summary>
        /// Removing a port does not clear mCurrentDevice, even when the removed port is the active
        /// one.
        /// </summary>
        private void PluginManager_MidiInPortRemoved(BaseMidiDevices sender, MidiInPort midiPort)
        {
            this.mCurrentAvailableInputDevices.Remove(midiPort);
            this.MidiInPortRemoved?.Invoke(sender, midiPort);
        }

        private void PluginManager_MidiOutPortAdded(BaseMidiDevices sender, MidiOutPort midiPort)
        {
            // Unlike inputs, outputs are not checked for duplicates. A port's position in this
            // list is the port number that SendMidiMessages uses, so a removal shifts the numbers
            // of the ports after it.
            this.mCurrentAvailableOutputDevices.Add(midiPort);
            this.MidiOutPortAdded?.Invoke(sender, midiPort);
        }

        private void PluginManager_MidiOutPortRemoved(BaseMidiDevices sender, MidiOutPort midiPort)
        {
            this.mCurrentAvailableOutputDevices.Remove(midiPort);
            this.MidiOutPortRemoved?.Invoke(sender, midiPort);
        }

        public void RefreshPlugins()
        {
        }

        /// <summary>
        /// The previous port's owning manager is detached with null before the new port is attached
        /// through its own owner. The plugin argument must not be null, since its PluginOwner is
        /// dereferenced.
        /// </summary>
        public void SetPluginDevice(MidiInPort plugin)
        {
            if (this.mCurrentDevice != null)
                this.mCurrentDevice.PluginOwner.SetMidiPortIn(null);

            this.mCurrentDevice = plugin;

            this.mCurrentDevice.PluginOwner.SetMidiPortIn(plugin);
        }

        public IEnumerable<MidiInPort> AvailableMidiInPorts
        {
            get { return this.mCurrentAvailableInputDevices; }
        }



        public IEnumerable<MidiOutPort> AvailableMidiOutPorts
        {
            get { return this.mCurrentAvailableOutputDevices; }
        }

        /// <summary>
        /// Active sensing is dropped before any other work is done.
        /// </summary>
        public void ProcessShortData(ref MidiData data, long timestamp)
        {
            if (data.Status == MidiStatus.ACTIVE_SENSING)
                return;

            // The offset is computed from 0 ms and clamped to the range 0 up to BufferSize. A
            // negative result becomes 0, and a result at or past the buffer size wraps, e.g. 600
            // with BufferSize 512 gives 88.
            double timestampToMs = 0;
            double deltaFrames = SoundEngineContext.MS_To_Samples(timestampToMs); // total offset back
            if (deltaFrames < 0)
                deltaFrames = 0;
            if (deltaFrames >= SoundEngineContext.BufferSize)
                deltaFrames %= SoundEngineContext.BufferSize;
            double framePos = deltaFrames;

            MidiMessage message = MidiMessage.Default;
            message.MidiData = data;

            switch (data.Status)
            {
                case MidiStatus.NoteOff:
                    if (this.OnMidiKeyboardNotePressed != null)
                    {
                        // A note-off is reported one frame later than a note-on at the same
                        // offset, so offset 0 gives 1 for an off and 0 for an on.
                        framePos++;
                        this.OnMidiKeyboardNotePressed(message.MidiData.Parameter1, message.MidiData.Parameter2, data.Status, framePos);
                    }

                    break;

                case MidiStatus.NoteOn:
                    // Velocity 0 on a note is the same as on note of, redirect it for compability.
                    // See: http://www.midi.org/techspecs/midimessages.php#3
                    if (data.Parameter2 == 0)
                    {
                        // Because data is passed by ref, the caller's MidiData also ends up with
                        // NoteOff status.
                        data.Status = MidiStatus.NoteOff;
                        message.MidiData = data;
                        if (this.OnMidiKeyboardNotePressed != null)
                        {
                            framePos++;
                            this.OnMidiKeyboardNotePressed(message.MidiData.Parameter1, message.MidiData.Parameter2, data.Status, framePos);
                        }
                    }
                    else
                    {
                        if (this.OnMidiKeyboardNotePressed != null)
                            this.OnMidiKeyboardNotePressed(message.MidiData.Parameter1, message.MidiData.Parameter2, data.Status, framePos);
                    }

                    break;
                // These statuses are accepted but raise no callback.
                case MidiStatus.POLY_PRESSURE:
                    break;
                case MidiStatus.PROGRAM_CHANGE:
                    break;
                case MidiStatus.PITCH_BEND:
                    break;
                case MidiStatus.MIDI_TIME_CODE:
                case MidiStatus.SONG_POSITION_POINTER:
                case MidiStatus.SONG_SELECT:
                case MidiStatus.TUNE_REQUEST:
                case MidiStatus.END_OF_EXCLUSIVE:
                case MidiStatus.TIMING_CLOCK:
                case MidiStatus.START:
                case MidiStatus.CONTINUE:
                case MidiStatus.STOP:
                case MidiStatus.ACTIVE_SENSING:
                case MidiStatus.SYSTEM_RESET:
                    break;

            }
        }


        /// <summary>
        /// Managers are disposed in reverse order of registration.
        /// </summary>
        public void Dispose()
        {
            for (int i = mAllPluginManagers.Count - 1; i >= 0; i--)
            {
                mAllPluginManagers[i].Dispose();
            }
        }

        /// <summary>
        /// A negative port throws, and a port past the end of the output list is silently ignored.
        /// The same index picks the port and is passed on to its owning manager.
        /// </summary>
        public void SendMidiMessages(List<MidiMessage> midiMessages, int port)
        {
            if (port < 0)
                throw new InvalidOperationException("Port can not be negative.");

            if (port >= this.mCurrentAvailableOutputDevices.Count)
                return;

            this.mCurrentAvailableOutputDevices[port].PluginOwner.SendMidiMessages(midiMessages, port);
        }
    }
}
