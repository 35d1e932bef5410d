/*
 * Connects USB MIDI devices, reported through a MidiDeviceConnectionWatcher, to the sound engine's
 * MIDI port model. Attach and detach callbacks create or drop one MidiInPort or MidiOutPort per
 * device, keep it in a dictionary keyed by the device, and register or unregister it with the base
 * class. Choosing an input port moves the event listener to that device, so only one input feeds
 * the engine at a time. Of its events, only note on and note off reach
 * SoundEngineContext.ProcessShortData. Outgoing messages go to every attached output device.
 */
using System.Collections.Generic;
using Android.Content;
using jp.valtelio.driver.midi.device;
using jp.valtelio.driver.midi.listener;
using Android.Runtime;
using Android.Hardware.Usb;
using ValraVo.Misc;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.MIDI;
using SoundEngine3.Debug;
using SharpDepend;
using static SoundEngine3.MIDI.BaseMidiDevices;
using Log = SoundEngine3.Debug.Log;

namespace Raltato.Droid.Wrappers
{
    class MidiDeviceAdapter31 : MidiDeviceExtendedBase, OnMidiDeviceAttachedListener, OnMidiDeviceDetachedListener, OnMidiInputEventListener
    {
        IThread mOutputThread;
        /// <summary>
        /// Maps each attached device to the port created for it, so a detach can find the port to
        /// unregister; each port's PortId holds the device in turn.
        /// </summary>
        Dictionary<MidiInputDevice, MidiInPort> midiInputs = new Dictionary<MidiInputDevice, MidiInPort>();
        Dictionary<MidiOutputDevice, MidiOutPort> midiOutputs = new Dictionary<MidiOutputDevice, MidiOutPort>();
        /// <summary>
        /// The only input device whose events reach this adapter; it stays null until SetMidiPortIn
        /// is first called.
        /// </summary>
        MidiInputDevice mCurrentInDevice;

        HashSet<MidiInputDevice> midiInputDevices;
        HashSet<MidiOutputDevice> midiOutputDevices;
        MidiDeviceConnectionWatcher deviceConnectionWatcher;

        public override string Name { get { return "MIDI 3.1"; } }

        public MidiDeviceAdapter31(Context context)
        {
            midiInputDevices = new HashSet<MidiInputDevice>();
            midiOutputDevices = new HashSet<MidiOutputDevice>();

            var usbManager = (UsbManager)context.GetSystemService(Context.UsbService);
            
            // The watcher receives this adapter as both its attach and its detach listener, which
            // is how the device callbacks below are reached.
            deviceConnectionWatcher = new MidiDeviceConnectionWatcher(context, usbManager, this, this);
        }

        public override void Dispose()
        {
        }

        public override MidiPortStatus GetMidiInPortStatus()
        {
            return MidiPortStatus.Original;
        }

        /// <summary>
        /// The previous device's listener is cleared first so its events stop arriving. The port's
        /// PortId is expected to be a MidiInputDevice, as set in onMidiInputDeviceAttached.
        /// </summary>
        public override void SetMidiPortIn(MidiInPort port)
        {
            if(mCurrentInDevice != null)
            {
                mCurrentInDevice.setMidiEventListener (null);
            }

            var p = port.PortId as MidiInputDevice;
            mCurrentInDevice = p;
            p.setMidiEventListener(this);
        }

        /// <summary>
        /// Each message is written on cable 0 to every attached output, using its status byte and
        /// two parameters; with no outputs attached, nothing is sent.
        /// </summary>
        protected override void OnSendMidiMessages(TimeMessage message)
        {
            var midiData = message.Message.MidiData;
            foreach (var port in midiOutputs.Values)
            {
                var outDevice = port.PortId as MidiOutputDevice;
                outDevice.sendMidiMessage(0, midiData.StatusByte, midiData.Parameter1, midiData.Parameter2);
            }
        }
        #region jp.valtelio.javax.sound.midi.spi.MidiDeviceProvider
        /// <summary>
        /// USB-level attach and detach are not acted on; ports are created only from the MIDI-level
        /// callbacks below.
        /// </summary>
        public void onDeviceAttached(UsbDevice usbDevice)
        {
        }

        public void onDeviceDetached(UsbDevice usbDevice)
        {
        }
        #endregion

        #region jp.valtelio.driver.midi.listener.OnMidiDeviceAttachedListener
        /// <summary>
        /// The product name becomes the port name; Dictionary.Add throws if the same device object
        /// is reported attached twice without a detach in between.
        /// </summary>
        public void onMidiInputDeviceAttached(MidiInputDevice midiInputDevice)
        {
            MidiInPort midiIn = new MidiInPort(midiInputDevice.getProductName(), midiInputDevice, this);
            midiInputs.Add(midiInputDevice, midiIn);
            AddMidiInput(midiIn);
            Log.Debug(this, "Midi in added: " + midiInputDevice.getDeviceAddress());
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a device never reported attached; the port
        /// leaves the base class's list before its map entry is removed.
        /// </summary>
        public void onMidiInputDeviceDetached(MidiInputDevice midiInputDevice)
        {
            MidiInPort midiIn = midiInputs[midiInputDevice];
            RemoveMidiInput(midiIn);
            midiInputs.Remove(midiInputDevice);
        }

        public void onMidiOutputDeviceAttached(MidiOutputDevice midiOutputDevice)
        {
            MidiOutPort midiOut = new MidiOutPort(midiOutputDevice.getProductName(), midiOutputDevice, this);
            midiOutputs.Add(midiOutputDevice, midiOut);
            AddMidiOutput(midiOut);
            Log.Debug(this, "Midi out added: " + midiOutputDevice.getDeviceAddress());
        }

        public void onMidiOutputDeviceDetached(MidiOutputDevice midiOutputDevice)
        {
            // Same lookup rule as for inputs: an output device that was never attached throws
            // KeyNotFoundException here.
            MidiOutPort midiOut = midiOutputs[midiOutputDevice];
            RemoveMidiOutput(midiOut);
            midiOutputs.Remove(midiOutputDevice);
        }
        #endregion

        #region jp.valtelio.driver.midi.listener.OnMidiInputEventListener
        /// <summary>
        /// Miscellaneous, cable, system and sysex events are received but dropped, as are the
        /// controller, program, pressure, pitch and parameter events further down.
        /// </summary>
        public void onMidiMiscellaneousFunctionCodes(MidiInputDevice sender, int cable, int byte1, int byte2, int byte3)
        {
        }

        public void onMidiCableEvents(MidiInputDevice sender, int cable, int byte1, int byte2, int byte3)
        {
        }

        public void onMidiSystemCommonMessage(MidiInputDevice sender, int cable, byte[] bytes)
        {
        }

        public void onMidiSystemExclusive(MidiInputDevice sender, int cable, byte[] systemExclusive)
        {
        }

        /// <summary>
        /// Repackages the driver's int values as a MidiData and passes it to the engine with 0 as
        /// the second argument; the byte casts keep only the low 8 bits of each value.
        /// </summary>
        public void onMidiNoteOff(MidiInputDevice sender, int cable, int channel, int note, int velocity)
        {
            MidiData data = new MidiData();
            data.Channel = (byte)channel;
            data.Status = MidiStatus.NoteOff;
            data.Parameter1 = (byte)note;
            data.Parameter2 = (byte)velocity;
            SoundEngineContext.ProcessShortData(data, 0);
        }

        /// <summary>
        /// Built the same way as note off but with NoteOn status; a note-on with velocity 0 is
        /// passed on unchanged as NoteOn.
        /// </summary>
        public void onMidiNoteOn(MidiInputDevice sender, int cable, int channel, int note, int velocity)
        {
            MidiData data = new MidiData();
            data.Channel = (byte)channel;
            data.Status = MidiStatus.NoteOn;
            data.Parameter1 = (byte)note;
            data.Parameter2 = (byte)velocity;
            SoundEngineContext.ProcessShortData(data, 0);
        }

        public void onMidiPolyphonicAftertouch(MidiInputDevice sender, int cable, int channel, int note, int pressure)
        {
        }

        public void onMidiControlChange(MidiInputDevice sender, int cable, int channel, int function, int value)
        {
        }

        public void onMidiProgramChange(MidiInputDevice sender, int cable, int channel, int program)
        {
        }

        public void onMidiChannelAftertouch(MidiInputDevice sender, int cable, int channel, int pressure)
        {
        }

        public void onMidiPitchWheel(MidiInputDevice sender, int cable, int channel, int amount)
        {
        }

        public void onMidiSingleByte(MidiInputDevice sender, int cable, int byte1)
        {
        }

        public void onMidiRPNReceived(MidiInputDevice sender, int cable, int channel, int function, int valueMSB, int valueLSB)
        {
        }

        public void onMidiNRPNReceived(MidiInputDevice sender, int cable, int channel, int function, int valueMSB, int valueLSB)
        {
        }
        #endregion
    }
}
