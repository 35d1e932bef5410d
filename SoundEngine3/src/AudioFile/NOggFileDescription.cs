using System;
using System.Text;
using System.IO;

namespace SoundEngine3.AudioFile
{
    /// <summary>Provides an Ogg Vorbis file parser.</summary>
    public sealed class NOggFileDescription : AudioFileDescription
    {
        /// <summary>Returns the file format</summary>
        public override string Name
        {
            get { return "Ogg Vorbis"; }
        }

        /// <summary>Returns the standard file extension associated with this file format.</summary>
        public override string FilenameType
        {
            get { return "ogg"; }
        }

        /// <summary>Gets whether the file can be decoded.</summary>
        public override bool SupportDecode
        {
            get { return true; }
        }

        /// <summary>Gets whether this file can be encoded.</summary>
        public override bool SupportEncode
        {
            get { return false; }
        }

        /// <summary>Evaluates whether the stream is valid.</summary>
        /// <param name="stream">The stream to evaluate</param>
        /// <returns>True if ogg file</returns>
        public override bool FileSupported(Stream stream)
        {
            byte[] oggStreamHeader = new byte[4];

            // Reads the first four bytes, which moves the stream position forward by up to four
            // bytes.
            stream.Read(oggStreamHeader, 0, oggStreamHeader.Length);

            // Every Ogg page begins with the four-byte capture pattern "OggS", so matching it is
            // enough to recognise the container here.
            if (Encoding.UTF8.GetString(oggStreamHeader, 0, oggStreamHeader.Length).Equals("OggS"))
            {
                return true;
            }

            return false;
        }

        /// <summary>Creates an instance of the ogg vorbis file wrapper.</summary>
        /// <returns>NOggFile instance</returns>
        public override AudioFilePathBase CreateInstance()
        {
            return new NOggFile(this);
        }
    }
}
