// Stand-in for jp.valtelio.driver.midi.device.MidiInputDevice (USB-MIDI driver): the input of a
// USB MIDI device; with no device attached it receives nothing.
using Android.Hardware.Usb;
using jp.valtelio.driver.midi.listener;

namespace jp.valtelio.driver.midi.device
{
    public sealed class MidiInputDevice
    {
        readonly UsbDevice mUsbDevice;
        OnMidiInputEventListener mMidiEventListener;

        internal MidiInputDevice(UsbDevice usbDevice)
        {
            mUsbDevice = usbDevice;
        }

        public string getProductName()
        {
            return mUsbDevice.DeviceName;
        }

        public string getDeviceAddress()
        {
            return mUsbDevice.DeviceName;
        }

        public void setMidiEventListener(OnMidiInputEventListener midiEventListener)
        {
            mMidiEventListener = midiEventListener;
        }
    }
}
