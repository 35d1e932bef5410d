// Stand-in for jp.valtelio.driver.midi.device.MidiDeviceConnectionWatcher (USB-MIDI driver): tells
// the listeners of each USB MIDI device the USB host has; none is attached here.
using Android.Content;
using Android.Hardware.Usb;
using jp.valtelio.driver.midi.listener;

namespace jp.valtelio.driver.midi.device
{
    public sealed class MidiDeviceConnectionWatcher
    {
        readonly OnMidiDeviceAttachedListener mAttachedListener;
        readonly OnMidiDeviceDetachedListener mDetachedListener;

        public MidiDeviceConnectionWatcher(Context context, UsbManager usbManager, OnMidiDeviceAttachedListener deviceAttachedListener, OnMidiDeviceDetachedListener deviceDetachedListener)
        {
            mAttachedListener = deviceAttachedListener;
            mDetachedListener = deviceDetachedListener;

            foreach (var usbDevice in usbManager.DeviceList.Values)
            {
                var input = new MidiInputDevice(usbDevice);
                var output = new MidiOutputDevice(usbDevice);
                mAttachedListener.onMidiInputDeviceAttached(input);
                mAttachedListener.onMidiOutputDeviceAttached(output);
            }
        }
    }
}
