/*
 * Round-trips MIDI between the MIDI writer, NAudio's reader and the sequencer to pin down faults
 * that gave wrong files or songs. One test writes a file with the standalone writer and reads it
 * back with NAudio, one hands a hand-built file to the importer, and one exports a song and reads
 * the track back.
 */
using System.IO;
using System.Linq;
using NAudio.Midi;
using PrireNex_Port.Conversions;
using SoundEngine3.SequenceContent;
using Xunit;

namespace ValraVo.Tests.Midi
{
    /// <summary>MIDI faults seen to give wrong files or songs.</summary>
    [Collection("SoundEngine")]
    public class MidiFaultTests
    {
        [Fact]
        public void StandaloneWriterWritesLongDeltasAsVariableLengthQuantities()
        {
            // Ticks are counted at 480 a quarter here, but the assertion compares raw ticks only,
            // so the division does not change the expected numbers.
            var format = new MidiFormat { Division = 480 };
            var track = new MidiFormatTrackData("Piano");
            track.noteOnOffNow(200, 60, 100);
            // A delta of 20000 is above 16383, so it needs three variable-length bytes; it counts
            // from the first note's end at 200, giving an absolute start of 20200.
            track.noteOn(20000, 62, 90);
            track.noteOff(130, 62);
            format.TrackDataEvents.Add(track);
            var stream = new MemoryStream();
            format.WriteToFile(stream);
            // Rewinding is needed, or the reader would start at the end of what was just written.
            stream.Position = 0;

            // NAudio's strict reading fails on a malformed file, and NoteLength comes from pairing
            // each note-on with its note-off.
            var notes = new MidiFile(stream, true).Events[0].OfType<NoteOnEvent>().Select(n => (n.NoteNumber, n.AbsoluteTime, n.NoteLength));
            Assert.Equal(new[] { (60, 0L, 200), (62, 20200L, 130) }, notes);

            // A stream that takes only part of the file reports it rather than leaving it cut short.
            Assert.ThrowsAny<System.Exception>(() => format.WriteToFile(new MemoryStream(new byte[32])));
        }

        [Fact]
        public void FileOfAnotherWriterImportsWithRunningStatusAndZeroVelocityNoteOffs()
        {
            byte[] track =
            {
                0x00, 0xFF, 0x03, 0x04, (byte)'K', (byte)'e', (byte)'y', (byte)'s',
                0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, // 500000 us a quarter: 120 BPM
                0x00, 0x90, 0x3C, 0x64,
                0x83, 0x00, 0x3C, 0x00, // 384 ticks on, running status, velocity 0 ends it
                0x00, 0x40, 0x50,
                0x60, 0x80, 0x40, 0x00,
                0x00, 0xFF, 0x2F, 0x00,
            };
            var file = new MemoryStream();
            file.Write(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0, 96 });
            // The track length is written as a single low byte, so the track must stay under 256
            // bytes.
            file.Write(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, 0, (byte)track.Length });
            file.Write(track);

            using (var rig = MidiJobTests.MidiRig())
            {
                string path = rig.Path2("keys.mid");
                File.WriteAllBytes(path, file.ToArray());
                MidiJobTests.Import(rig, path);

                var sequencer = rig.Core.SoundEngine.Sequencer;
                // Tempo comes from the set-tempo meta event, not from a default.
                Assert.Equal(120, sequencer.Time.Tempo);
                Assert.Equal("Keys", Assert.Single(sequencer.Tracks).Name);
                // 96 ticks a quarter in the file, 960 in the sequencer.
                Assert.Equal(new[] { (60, 0.0, 3840.0, 100), (64, 3840.0, 960.0, 80) },
                    sequencer.Patterns.SelectMany(p => p.Sequences).SelectMany(s => s.Notes).Select(n => ((int)n.NoteKey, n.Start, n.Length, (int)n.Velocity)));
            }
        }

        [Fact]
        public void SongExportWritesEachReferenceAtItsStart()
        {
            using (var rig = MidiJobTests.MidiRig())
            {
                rig.NewAlbum("Loop");
                Pattern pattern = rig.IC.CreatePattern("Riff");
                rig.IC.AddNote(rig.Core.SoundEngine.Sequencer.CreateSequence(rig.IC.CreateTrack("Guitar", "Modulizer"), pattern), 0, 240, 40, 100);
                // References are created out of order, at 3840 then 960, so the sorted expectation
                // shows the export orders them by start.
                rig.IC.CreateReference(pattern, 3840, 240, 1);
                rig.IC.CreateReference(pattern, 960, 240, 1);
                string path = rig.Path2("docs/Loop.mid");
                bool isAlbum;
                // Single() requires the format to offer exactly one setting.
                rig.Core.GetExportFormat(path, out isAlbum).Settings.Single().RawValue = 1; // Song_MultiTrack
                rig.IC.SaveAlbum(rig.Core.CurrentAlbum, path);
                rig.Drain();

                // The exported track is found by its "Riff" text event rather than by its index.
                var riff = new MidiFile(path, true).Events.Single(t => t.OfType<TextEvent>().Any(e => e.Text == "Riff"));
                Assert.Equal(new[] { (960L, 240), (3840L, 240) }, riff.OfType<NoteOnEvent>().Select(n => (n.AbsoluteTime, n.NoteLength)));
            }
        }
    }
}
