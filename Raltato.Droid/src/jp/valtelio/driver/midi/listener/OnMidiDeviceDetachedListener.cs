using System;

using Android.Hardware.Usb;

using jp.valtelio.driver.midi.device;

#pragma warning disable 1591

namespace jp.valtelio.driver.midi.listener
{
    /// <summary>
    /// MIDIDevice detachment listener
    /// </summary>
	public interface OnMidiDeviceDetachedListener
	{
		/// <summary>
		/// When the USB MIDI device has detached from this system. <br />
		///※ Use onMidiInputDeviceDetached() and onMidiOutputDeviceDetached() instead.
		/// </summary>
		/// <param name="usbDevice">detached device information</param>
		[Obsolete]
		void onDeviceDetached(UsbDevice usbDevice);

		/// <summary>
		/// When the USB MIDI InputDevice has detached from this system.
		/// </summary>
		/// <param name="midiInputDevice">detached device information</param>
		void onMidiInputDeviceDetached(MidiInputDevice midiInputDevice);

		/// <summary>
		/// When the USB MIDI OutputDevice has detached from this system.
		/// </summary>
		/// <param name="midiOutputDevice">detached device information</param>
		void onMidiOutputDeviceDetached(MidiOutputDevice midiOutputDevice);
	}
}
