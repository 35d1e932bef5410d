using System;

using Android.Hardware.Usb;

using jp.valtelio.driver.midi.device;

#pragma warning disable 1591

namespace jp.valtelio.driver.midi.listener
{
    /// <summary>
    /// MIDIDevice attachment listener
    /// </summary>
	public interface OnMidiDeviceAttachedListener
	{
		/// <summary>
		/// When the USB MIDI device has attached to this system. <br />
		/// NOTE: must call UsbManager.requestPermission() before using UsbDevice.<br />
		/// ※ Use onMidiInputDeviceAttached() and onMidiOutputDeviceAttached() instead.
		/// </summary>
		/// <param name="usbDevice">attached device information</param>
		[Obsolete]
		void onDeviceAttached(UsbDevice usbDevice);

		/// <summary>
		/// When the USB MIDI InputDevice has attached to this system.
		/// </summary>
		/// <param name="midiInputDevice">attached device information</param>
		void onMidiInputDeviceAttached(MidiInputDevice midiInputDevice);

		/// <summary>
		/// When the USB MIDI OutputDevice has attached to this system.
		/// </summary>
		/// <param name="midiOutputDevice">attached device information</param>
		void onMidiOutputDeviceAttached(MidiOutputDevice midiOutputDevice);
	}
}
