/*
 * Holds a MIDI track chunk's type tag and data length.
 */
namespace SteganoMidi
{
	public struct MidiTrackHeader
	{
		public char[] HeaderType;
		public int DataLength;
	}
}
