using System;

using jp.valtelio.driver.midi.device;

#pragma warning disable 1591

namespace jp.valtelio.driver.midi.listener
{
    /// <summary>
    /// MIDI received events listener
    /// </summary>
	public interface OnMidiInputEventListener
	{
		/// <summary>
		/// Miscellaneous function codes.  Reserved for future extensions.
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="byte1">MIDI status code (in Hex: 0x00 or 0x01)</param>
		/// <param name="byte2">MIDI byte code</param>
		/// <param name="byte3">MIDI byte code (byte3 field is optional)</param>
		void onMidiMiscellaneousFunctionCodes(MidiInputDevice sender, int cable, int byte1, int byte2, int byte3);

		/// <summary>
		/// Cable events. Reserved for future expansion.
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="byte1">MIDI status code (in Hex: 0x00 or 0x01)</param>
		/// <param name="byte2">MIDI byte code</param>
		/// <param name="byte3">MIDI byte code (byte3 field is optional)</param>
		void onMidiCableEvents(MidiInputDevice sender, int cable, int byte1, int byte2, int byte3);

		/// <summary>
		/// System Common messages other than system exclusive.
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="bytes">MIDI byte codes</param>
		void onMidiSystemCommonMessage(MidiInputDevice sender, int cable, byte[] bytes);

		/// <summary>
		/// System Exclusive
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="systemExclusive">SysEx bytes (includes SysEx terminator: 0xf7)</param>
		void onMidiSystemExclusive(MidiInputDevice sender, int cable, byte[] systemExclusive);

		/// <summary>
		/// Note Off
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="note">note no (0-127)</param>
		/// <param name="velocity">velocity (0-127)</param>
		void onMidiNoteOff(MidiInputDevice sender, int cable, int channel, int note, int velocity);

		/// <summary>
		/// Note On
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="note">note no (0-127)</param>
		/// <param name="velocity">velocity (0-127)</param>
		void onMidiNoteOn(MidiInputDevice sender, int cable, int channel, int note, int velocity);

		/// <summary>
		/// Poly-Key Pressure
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="note">MIDI note number (0-127)</param>
		/// <param name="pressure">pressure (0-127)</param>
		void onMidiPolyphonicAftertouch(MidiInputDevice sender, int cable, int channel, int note, int pressure);

		/// <summary>
		/// Control Change
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="function">control function (0-127)</param>
		/// <param name="value">value (0-127)</param>
		void onMidiControlChange(MidiInputDevice sender, int cable, int channel, int function, int value);

		/// <summary>
		/// Program Change
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="program">new program number</param>
		void onMidiProgramChange(MidiInputDevice sender, int cable, int channel, int program);

		/// <summary>
		/// Channel Pressure
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="pressure">pressure value</param>
		void onMidiChannelAftertouch(MidiInputDevice sender, int cable, int channel, int pressure);

		/// <summary>
		/// Pitch Bend Change
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="amount">amount value (0-16383)</param>
		void onMidiPitchWheel(MidiInputDevice sender, int cable, int channel, int amount);

		/// <summary>
		/// Single Byte
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="byte1">a byte</param>
		void onMidiSingleByte(MidiInputDevice sender, int cable, int byte1);

		/// <summary>
		/// NRPN Control Change
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="function">control function</param>
		/// <param name="valueMSB">11bit coarse data value (0-127)</param>
		/// <param name="valueLSB">11bit fine data value (0-127)</param>
		void onMidiRPNReceived(MidiInputDevice sender, int cable, int channel, int function, int valueMSB, int valueLSB);

		/// <summary>
		/// Non-registered Parameter Number
		/// </summary>
		/// <param name="sender">send device</param>
		/// <param name="cable">virtual cable number</param>
		/// <param name="channel">MIDI channel (0-15)</param>
		/// <param name="function">control function</param>
		/// <param name="valueMSB">11bit coarse data value (0-127)</param>
		/// <param name="valueLSB">11bit fine data value (0-127)</param>
		void onMidiNRPNReceived(MidiInputDevice sender, int cable, int channel, int function, int valueMSB, int valueLSB);
	}
}
