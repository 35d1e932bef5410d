namespace DataStreamer.Types
{
    /// <summary>
    /// Contract for every wire field. ProcessSerialize and ProcessDeserialize must visit the same
    /// members in the same order and advance bitOffset by exactly BitCount bits. Otherwise every
    /// later field is read at the wrong position.
    /// </summary>
    public interface IBitStreamer
    {
        /// <summary>
        /// Gets the size used for this specific bitstreamer. Used when serialzing.
        /// </summary>
        int BitCount { get; }

        /// <summary>
        /// Adds the object to the byte[]. This method must be called in combination with <see cref="ProcessDeserialize"/>.
        /// This method is used when the object gets serialized.
        /// </summary>
        /// <param name="rawData">The data written so far. </param>
        /// <param name="bitOffset">The offset on where to continue. This value must be incremented with the size added. </param>
        void ProcessSerialize(byte[] rawData, ref int bitOffset);

        /// <summary>
        /// Gets the data from the byte[]. This method must be called in combination with <see cref="ProcessSerialize"/>.
        /// This method is used when the object gets deserialized.
        /// </summary>
        /// <param name="rawData">The data to gather from. </param>
        /// <param name="bitOffset">The offset where this package should get its data. 
        /// This value must be incremented with the size that is read. </param>
        void ProcessDeserialize(byte[] rawData, ref int bitOffset);
    }
}
