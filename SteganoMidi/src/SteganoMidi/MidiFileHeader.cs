/*
 * Holds the fields read from a MIDI file header chunk.
 */
namespace SteganoMidi
{
	public struct MidiFileHeader
	{
		public char[] HeaderType;
		public byte[] DataLength;
		public short FileType;
		public short CountTracks;
		public short Division;
	}
}
