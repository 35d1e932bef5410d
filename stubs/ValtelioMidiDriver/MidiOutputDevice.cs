// Stand-in for jp.valtelio.driver.midi.device.MidiOutputDevice (USB-MIDI driver): the output of a
// USB MIDI device; with no device attached nothing is sent.
using Android.Hardware.Usb;

namespace jp.valtelio.driver.midi.device
{
    public sealed class MidiOutputDevice
    {
        readonly UsbDevice mUsbDevice;

        internal MidiOutputDevice(UsbDevice usbDevice)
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

        /// <summary>
        /// A USB-MIDI event packet: code index number, then up to three MIDI bytes.
        /// </summary>
        public void sendMidiMessage(int codeIndexNumber, int byte1, int byte2, int byte3)
        {
        }
    }
}
