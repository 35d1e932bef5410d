// Stand-in for MidiSharp.MidiSequence (MidiSharp is served by no registry): a standard MIDI file
// whose chunks are framed here and whose events are written by NAudio.Midi.
using System.IO;
using System.Text;

namespace MidiSharp
{
    /// <summary>
    /// A MIDI file of tracks, timed in ticks of Division per quarter note.
    /// </summary>
    public class MidiSequence
    {
        public MidiSequence(Format format, int division)
        {
            Format = format;
            Division = division;
            Tracks = new MidiTrackCollection();
        }

        public Format Format { get; private set; }
        public int Division { get; private set; }
        public MidiTrackCollection Tracks { get; private set; }

        /// <summary>
        /// Writes the header chunk and one track chunk a track; the stream stays open.
        /// </summary>
        public void Save(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                WriteChunk(writer, "MThd", new byte[] { 0, (byte)Format, (byte)(Tracks.Count >> 8), (byte)Tracks.Count, (byte)(Division >> 8), (byte)Division });
                foreach (MidiTrack track in Tracks)
                {
                    using (var body = new MemoryStream())
                    {
                        using (var bodyWriter = new BinaryWriter(body, Encoding.ASCII, true))
                        {
                            long time = 0, written = 0;
                            foreach (Events.MidiEvent midiEvent in track.Events)
                            {
                                time += midiEvent.DeltaTime;
                                midiEvent.ToNAudio(time).Export(ref written, bodyWriter);
                            }
                        }
                        WriteChunk(writer, "MTrk", body.ToArray());
                    }
                }
            }
        }

        static void WriteChunk(BinaryWriter writer, string type, byte[] data)
        {
            writer.Write(Encoding.ASCII.GetBytes(type));
            writer.Write(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            writer.Write(data);
        }
    }
}
