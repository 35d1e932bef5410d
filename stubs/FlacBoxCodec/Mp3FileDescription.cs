// Stand-in for FlacBoxCodec.Mp3FileDescription (FlacBox codec library, served by no registry): the
// MP3 file format for the sound engine's audio samples; decoding is handed on to NLayer.
using System.IO;
using SoundEngine3.AudioFile;

namespace FlacBoxCodec
{
    public sealed class Mp3FileDescription : AudioFileDescription
    {
        public override string Name
        {
            get { return "MP3"; }
        }

        public override string FilenameType
        {
            get { return "mp3"; }
        }

        public override bool SupportDecode
        {
            get { return true; }
        }

        public override bool SupportEncode
        {
            get { return false; }
        }

        /// <summary>
        /// An ID3v2 tag or an MPEG audio frame sync (11 set bits) at the start of the stream.
        /// </summary>
        public override bool FileSupported(Stream stream)
        {
            byte[] header = new byte[3];
            if (stream.Read(header, 0, header.Length) < 2)
                return false;
            if (header[0] == 'I' && header[1] == 'D' && header[2] == '3')
                return true;
            return header[0] == 0xFF && (header[1] & 0xE0) == 0xE0;
        }

        public override AudioFilePathBase CreateInstance()
        {
            return new Mp3File(this);
        }
    }
}
