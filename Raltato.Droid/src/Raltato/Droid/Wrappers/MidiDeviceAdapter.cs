/*
 * Tracks Android MIDI devices and opens a chosen input port. The constructor registers a device
 * callback that posts to the main thread. It then replays already attached devices through the
 * same OnDeviceAdded path, so the port dictionaries fill the same way for present and later
 * devices. Each port maps to its device; device output ports are offered as MidiInPort, the others
 * as MidiOutPort. SetMidiPortIn records the port and opens its device asynchronously, and
 * OnDeviceOpened then reads that recorded port to open the matching output port. Sending messages
 * does nothing.
 */
using System;
using System.Collections.Generic;
using Android.Media.Midi;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using static SoundEngine3.MIDI.BaseMidiDevices;
using Android.Runtime;
using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;
using ValraVo.Misc;

namespace Raltato.Droid.Wrappers
{
	class MidiDeviceAdapter : MidiDeviceExtendedBase
	{
        Handler mHandler;
        MidiManager mMidiManager;
        PrivateDeviceCallback mPrivateDeviceCallback;
        internal Dictionary<MidiDeviceInfo.PortInfo, MidiDeviceInfo> mPortDevicePair = new Dictionary<MidiDeviceInfo.PortInfo, MidiDeviceInfo>();
        internal Dictionary<MidiDeviceInfo.PortInfo, MidiInPort> mAvailableMidiInPorts = new Dictionary<MidiDeviceInfo.PortInfo, MidiInPort>();
        internal Dictionary<MidiDeviceInfo.PortInfo, MidiOutPort> mAvailableMidiOutPorts = new Dictionary<MidiDeviceInfo.PortInfo, MidiOutPort>();
        MidiInPort mCurrentMidiIn;
        MidiOutputPort mCurrentMidiIn_port;
        public override string Name { get { return "Android MIDI API"; } }

        public MidiDeviceAdapter(Context context)
        {
            mMidiManager = (MidiManager)context.GetSystemService(Context.MidiService);
            // Without the MIDI service no callback is registered and the dictionaries stay empty.
            if (mMidiManager != null)
            {
                // Device callbacks and OnDeviceOpened are delivered through this handler on the
                // main looper.
                mHandler = new Handler(Looper.MainLooper);
                mPrivateDeviceCallback = new PrivateDeviceCallback(this);
                mMidiManager.RegisterDeviceCallback(mPrivateDeviceCallback, mHandler);
                foreach (var info in mMidiManager.GetDevices())
                {
                    mPrivateDeviceCallback.OnDeviceAdded(info);
                }
            }
        }
        public override void Dispose()
        {
        }

        public override MidiPortStatus GetMidiInPortStatus()
        {
            return MidiPortStatus.Original;
        }

        public override void SetMidiPortIn(MidiInPort port)
        {
            // Stored before OpenDevice because OnDeviceOpened reads it once the device has opened.
            mCurrentMidiIn = port;
            var id = port.PortId as MidiDeviceInfo.PortInfo;
            // The port must still be mapped here; the indexer throws if its device was removed.
            var d = mPortDevicePair[id];
            mMidiManager.OpenDevice(d, mPrivateDeviceCallback, mHandler);
        }

        public override void SendMidiMessages(List<MidiMessage> messages, int port)
        {

        }

        protected override void OnSendMidiMessages(TimeMessage message)
        {
        }

        class PrivateDeviceCallback : MidiManager.DeviceCallback, MidiManager.IOnDeviceOpenedListener
        {
            MidiDeviceAdapter mInstance;
            public PrivateDeviceCallback(MidiDeviceAdapter instance)
            {
                mInstance = instance;
            }
            public override void OnDeviceAdded(MidiDeviceInfo device)
            {
                foreach (var port in device.GetPorts())
                {
                    // Add throws if this port is already mapped, while the two port dictionaries
                    // below simply overwrite.
                    mInstance.mPortDevicePair.Add(port, device);
                    // A device's output port carries data to the app, so it is offered here as an
                    // input port.
                    if (port.Type == MidiPortType.Output)
                    {
                        mInstance.mAvailableMidiInPorts[port] = new MidiInPort(port.Name, port, mInstance);
                    }
                    else
                    {
                        mInstance.mAvailableMidiOutPorts[port] = new MidiOutPort(port.Name, port, mInstance);
                    }
                }
            }
            public override void OnDeviceRemoved(MidiDeviceInfo device)
            {
                foreach (var port in device.GetPorts())
                {
                    // Dictionary.Remove ignores ports that were never added.
                    mInstance.mPortDevicePair.Remove(port);
                    if (port.Type == MidiPortType.Output)
                    {
                        mInstance.mAvailableMidiInPorts.Remove(port);
                    }
                    else
                    {
                        mInstance.mAvailableMidiOutPorts.Remove(port);
                    }
                }
            }

            public void OnDeviceOpened(MidiDevice device)
            {
                // The port number comes from the PortInfo kept as the recorded port's PortId.
                var port = (mInstance.mCurrentMidiIn.PortId as MidiDeviceInfo.PortInfo).PortNumber;
                mInstance.mCurrentMidiIn_port = device.OpenOutputPort(port);
            }
        }
	}
}
