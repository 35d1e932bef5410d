/*
 * Checks a song's round trip through a standard MIDI file. A CoreRig gets the MIDI export and
 * import formats, and a two-track song is built through the interface controller and saved as
 * .mid. NAudio then reads the file back to check tick resolution, track names, tempo and notes.
 * Finally the controller opens the same file, and the sequencer must hold the same tracks, tempo
 * and notes. MidiRig and Import are internal so other tests can reuse them; Import waits on
 * OnSongLoaded while pumping the rig.
 */
using System.Linq;
using MidiFormats;
using NAudio.Midi;
using SoundEngine3.SequenceContent;
using ValraVo.Tests.Core;
using Xunit;

namespace ValraVo.Tests.Midi
{
    /// <summary>
    /// Songs to and from .mid through the import/export dialogs' calls (InterfaceController
    /// SaveAlbum/OpenAlbum), with the MIDI formats added as the mobile start's ManualPluginLoader adds them.
    /// </summary>
    [Collection("SoundEngine")]
    public class MidiJobTests
    {
        /// <summary>
        /// Notes are listed in the order they are expected back, grouped by track and then by
        /// start, so the flattened export and import lists can be compared item by item. Starts and
        /// lengths are ticks at 960 per quarter note, as the export check asserts; the second bass
        /// note, for example, starts one quarter in at 960 and lasts half a quarter at 480.
        /// </summary>
        static readonly (string Track, byte Key, int Start, int Length, byte Velocity)[] Notes =
        {
            ("Bass", 36, 0, 240, 100), ("Bass", 38, 960, 480, 90),
            ("Lead", 72, 120, 120, 80), ("Lead", 76, 2000, 600, 110),
        };

        /// <summary>
        /// Both formats are registered on the core before any save or open, so the .mid filter
        /// shows in the export and import lists.
        /// </summary>
        internal static CoreRig MidiRig()
        {
            var rig = new CoreRig();
            rig.Core.AddExportFormat(new MidiExporterFormat());
            rig.Core.AddImportFormat(new MidiExporterImporterFormat());
            return rig;
        }

        /// <summary>Opens the file as the import dialog does and waits until it is loaded.</summary>
        internal static void Import(CoreRig rig, string path)
        {
            bool loaded = false;
            // The handler is attached before OpenAlbum so a load that finishes during the call
            // still sets the flag. The subscription is never removed and lasts as long as the rig.
            rig.IC.OnSongLoaded += () => loaded = true;
            rig.IC.OpenAlbum(path);
            rig.Pump(() => loaded);
        }

        [Fact]
        public void SongExportsToMidiFileAndImportsBack()
        {
            using (var rig = MidiRig())
            {
                // The filter strings are checked first, in the form a file dialog lists them.
                Assert.Contains("MIDI|*.mid", rig.Core.GetExportFormatFileSupports());
                Assert.Contains("MIDI|*.mid", rig.Core.GetImportFormatFileSupports());
                rig.NewAlbum("Tune");
                foreach (string name in new[] { "Bass", "Lead" })
                {
                    // Each name gets one track and one pattern, joined by a sequence that receives
                    // that track's notes from Notes.
                    Sequence sequence = rig.Core.SoundEngine.Sequencer.CreateSequence(rig.IC.CreateTrack(name, "Modulizer"), rig.IC.CreatePattern(name));
                    foreach (var n in Notes.Where(n => n.Track == name))
                        rig.IC.AddNote(sequence, n.Start, n.Length, n.Key, n.Velocity);
                }
                // Tempo is set after the notes, and the export must carry it into every note
                // track.
                rig.IC.Tempo = 140;
                string path = rig.Path2("docs/Tune.mid");
                rig.IC.SaveAlbum(rig.Core.CurrentAlbum, path);
                // Drain lets the save finish before NAudio opens the file.
                rig.Drain();

                var file = new MidiFile(path, true);
                Assert.Equal(960, file.DeltaTicksPerQuarterNote);
                // Only tracks with note-on events are kept, so a track in the file that holds just
                // meta events is skipped.
                var tracks = Enumerable.Range(0, file.Tracks).Select(i => file.Events[i]).Where(t => t.OfType<NoteOnEvent>().Any()).ToList();
                Assert.Equal(new[] { "Bass", "Lead" }, tracks.Select(t => t.OfType<TextEvent>().Single(e => e.MetaEventType == MetaEventType.SequenceTrackName).Text));
                // Each note track must hold exactly one tempo event, equal to 140 to two decimal
                // places.
                Assert.All(tracks, t => Assert.Equal(140, t.OfType<TempoEvent>().Single().Tempo, 2));
                // NAudio fills NoteLength by pairing each note-on with its note-off, so matching
                // lengths also prove the off events are in the right places.
                Assert.Equal(Notes.Select(n => (n.Key, n.Start, n.Length, n.Velocity)),
                    tracks.SelectMany(t => t.OfType<NoteOnEvent>().Select(e => ((byte)e.NoteNumber, (int)e.AbsoluteTime, e.NoteLength, (byte)e.Velocity))));

                // The same rig opens the file it has just written.
                Import(rig, path);
                var sequencer = rig.Core.SoundEngine.Sequencer;
                Assert.Equal(140, sequencer.Time.Tempo);
                Assert.Equal(new[] { "Bass", "Lead" }, sequencer.Tracks.Select(t => t.Name));
                // Imported starts and lengths are doubles and must equal the exported tick values.
                // Each note is tied back to its track by name through the sequence that references
                // it.
                Assert.Equal(Notes.Select(n => (n.Track, n.Key, (double)n.Start, (double)n.Length, n.Velocity)),
                    sequencer.Patterns.SelectMany(p => p.Sequences).SelectMany(s => s.Notes.Select(n => (s.ReferencedToTrack.Name, n.NoteKey, n.Start, n.Length, n.Velocity))));
            }
        }
    }
}
