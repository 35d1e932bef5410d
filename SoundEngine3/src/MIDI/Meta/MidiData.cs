namespace SoundEngine3.MIDI.Meta
{
    /// <summary>
    /// One short MIDI message: its status, channel and two data bytes. Data is the packed form that
    /// MIDI drivers use: status byte lowest, then Parameter1, then Parameter2.
    /// </summary>
    public struct MidiData
    {
        public MidiStatus Status;
        public byte Channel;
        public byte Parameter1;
        public byte Parameter2;

        public static readonly MidiData Default = new MidiData();

        /// <summary>
        /// Unpacks a short message. Channel messages (below 0xF0) split into status and channel.
        /// </summary>
        public MidiData(int data)
        {
            int statusByte = data & 0xFF;
            Status = (MidiStatus)(statusByte < 0xF0 ? statusByte & 0xF0 : statusByte);
            Channel = (byte)(statusByte < 0xF0 ? statusByte & 0x0F : 0);
            Parameter1 = (byte)((data >> 8) & 0xFF);
            Parameter2 = (byte)((data >> 16) & 0xFF);
        }

        /// <summary>
        /// The status with the channel in its lower nibble, as sent on the wire.
        /// </summary>
        public byte StatusByte
        {
            get { return (byte)((int)Status | (Channel & 0x0F)); }
        }

        /// <summary>
        /// The packed short message.
        /// </summary>
        public int Data
        {
            get { return StatusByte | (Parameter1 << 8) | (Parameter2 << 16); }
        }
    }
}
