/*
 * Describes AIFF as decodable but not encodable and detects it by running AiffFile.ReadAiffHeader
 * on the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SoundEngine3.AudioFile
{
    public sealed class AiffFileDescription : AudioFileDescription
    {
        public override string Name { get { return "Aiff"; } }
        public override string FilenameType { get { return "aiff"; } }
        public override bool SupportDecode { get { return true; } }
        public override bool SupportEncode { get { return false; } }

        /// <summary>
        /// Parses from the stream's current position and leaves the stream wherever the parse
        /// stopped. Any exception from a short or malformed stream counts as unsupported.
        /// </summary>
        public override bool FileSupported(Stream stream)
        {
            try
            {
                long dataChunkStart;
                int dataChunkLength;
                ushort channels;
                int sampleRate;
                int bitRate;
                int bitsPerSample;
                List<AiffFile.AiffChunk> chunks = new List<AiffFile.AiffChunk>();
                return AiffFile.ReadAiffHeader(stream, out dataChunkStart, out dataChunkLength, chunks, out channels, out sampleRate, out bitRate, out bitsPerSample);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Each call returns a new AiffFile bound to this description.
        /// </summary>
        public override AudioFilePathBase CreateInstance()
        {
            return new AiffFile(this);
        }
    }
}
