/*
 * Writes the sound engine's current patterns to a multi-track MIDI file through MidiSharp, as a
 * song export with a single "Export type" setting. The constructor registers that setting, and its
 * change handler stores the choice in mExportType. SaveSong reads that field, builds a
 * MidiSequence, and hands it to WritePatternOnly or WriteSong. Each of those adds one track per
 * sequence of every pattern and walks tick by tick to place the note-on and note-off events. Only
 * single songs can be saved; album saving throws.
 */
using System;
using System.Linq;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using SoundEngine3.AudioContent;
using static SharpDepend.Manager;
using SoundEngine3.DspPlugins.Meta;

namespace MidiFormats
{
    public class MidiExporterFormat : BaseExportFormat
    {
        public override string[] AlbumFilenameType
        {
            get { return new string[0]; }
        }

        public override string AlbumFormatName
        {
            get { return string.Empty; }
        }

        public override string[] SongFilenameType
        {
            get { return new string[] { ".mid" }; }
        }

        public override string SongFormatName
        {
            get { return "MIDI"; }
        }

        public override Version FormatVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Starts as PatternsOnly_MultiTrack, the enum's zero value, until the setting reports a
        /// change.
        /// </summary>
        ExportMidiType mExportType;

        public MidiExporterFormat()
        {
            {
                var exportMidiType = new EnumParameter<ExportMidiType>(null);
                // The handler reads EnumValue back from the parameter it closes over, so
                // mExportType follows every later change of the setting.
                exportMidiType.OnValueChanged += (b) =>
                {
                    mExportType = exportMidiType.EnumValue;
                };
                exportMidiType.Label = "Export type";
                AddSetting(exportMidiType);
            }
        }

        public override bool FileSupported(System.IO.Stream stream)
        {
            // Any stream is accepted without being read.
            return true;
        }

        protected override void SaveAlbum(AlbumSolutionFile root, string path, FormatProgress progress)
        {
            // Album export is rejected, in line with the empty album name and file types above.
            throw new NotSupportedException();
        }

        protected override void SaveSong(Song song, FormatProgress progress)
        {
            // Only the destination path comes from the song; the notes are read from the global
            // sequencer.
            var path = song.FilePath;
            int noteCount = 0;

            var format = MidiSharp.Format.Type1;
            // Both export types write format 1, several tracks played together; the default case
            // only catches values outside the enum.
            switch (mExportType)
            {
                case ExportMidiType.PatternsOnly_MultiTrack:
                    format = MidiSharp.Format.Type1;
                    break;
                case ExportMidiType.Song_MultiTrack:
                    format = MidiSharp.Format.Type1;
                    break;
                default:
                    throw new NotSupportedException();
            }
            // The event deltas below are counted in sequencer ticks, so the file's division is the
            // sequencer's PPQ resolution.
            var midiFile = new MidiSharp.MidiSequence(format, (int)Context.SoundEngine.Sequencer.Time.PpqResolution);

            int lastLength = 0;
            foreach (var item in Context.SoundEngine.Sequencer.References)
            {
                if (lastLength < item.Start * 8 + item.Length * 8)
                    lastLength = (int)(item.Start * 8 + item.Length * 8);
            }
            foreach (var pattern in Context.SoundEngine.Sequencer.Patterns)
            {
                foreach (var sequence in pattern.Sequences)
                {
                    foreach (var note in sequence.Notes)
                        noteCount++;
                }
            }
            if (mExportType == ExportMidiType.PatternsOnly_MultiTrack)
            {
                WritePatternOnly(midiFile);
            }
            else
            {
                WriteSong(midiFile);
            }
            
            try
            {
                // An I/O failure is recorded as a problem instead of propagating, so the caller
                // sees no exception.
                using (var file = FileManager.CreateFile(path))
                {
                    midiFile.Save(file);
                }
            }
            catch (System.IO.IOException e)
            {
                Problems.AddProblem("Error while saving midi file '" + e.Message + "'");
            }
        }

        private void WritePatternOnly(MidiSharp.MidiSequence midiFile)
        {
            int deltaOld = 0;
            foreach (var pattern in Context.SoundEngine.Sequencer.Patterns)
            {
                foreach (var sequence in pattern.Sequences)
                {
                    var track = midiFile.Tracks.AddNewTrack();
                    track.Events.Add(new MidiSharp.Events.Meta.Text.SequenceTrackNameTextMetaMidiEvent(0, pattern.Name));
                    // MIDI tempo is microseconds per quarter note: 60000000 / 120 BPM gives
                    // 500000.
                    track.Events.Add(new MidiSharp.Events.Meta.TempoMetaMidiEvent(0, (int)(60000000 / Context.SoundEngine.Sequencer.Time.Tempo)));
                    // Deltas restart for each track because each track's events are timed from its
                    // own start.
                    deltaOld = 0;
                    // The loop includes the length, where the last note ends.
                    for (int i = 0, len = (int)sequence.GetLength(); i <= len; i++)
                    {
                        foreach (var note in sequence.Notes)
                        {
                            // The delta is the gap since the last written event, so a second note
                            // event on the same tick gets 0. For a note at 4 with length 2, the
                            // note-on gets delta 4 and the note-off gets delta 2.
                            int delta = i - deltaOld;
                            // Start and end are truncated to whole ticks before they are compared
                            // with i.
                            if ((int)note.Start == i)
                            {
                                track.Events.Add(new MidiSharp.Events.Voice.Note.OnNoteVoiceMidiEvent(delta, 0, note.NoteKey, note.Velocity));
                                deltaOld = i;
                            }
                            if ((int)(note.Start + note.Length) == i)
                            {
                                track.Events.Add(new MidiSharp.Events.Voice.Note.OffNoteVoiceMidiEvent(delta, 0, note.NoteKey, note.Velocity));
                                deltaOld = i;
                            }
                        }
                    }
                    // Every track ends with an End of Track meta event at delta 0.
                    track.Events.Add(new MidiSharp.Events.Meta.EndOfTrackMetaMidiEvent(0));
                }
            }
        }

        private void WriteSong(MidiSharp.MidiSequence midiFile)
        {
            int deltaOld = 0;
            foreach (var pattern in Context.SoundEngine.Sequencer.Patterns)
            {
                foreach (var sequence in pattern.Sequences)
                {
                    var track = midiFile.Tracks.AddNewTrack();
                    track.Events.Add(new MidiSharp.Events.Meta.Text.SequenceTrackNameTextMetaMidiEvent(0, pattern.Name));
                    track.Events.Add(new MidiSharp.Events.Meta.TempoMetaMidiEvent(0, (int)(60000000 / Context.SoundEngine.Sequencer.Time.Tempo)));
                    // All references of a pattern write into the same track, in the order they
                    // start, each over the ticks it covers.
                    deltaOld = 0;
                    // Because deltaOld only resets per track, the first event after a reference's
                    // start also covers the silence since the previous event, or since tick 0.
                    foreach (var reference in pattern.BelongsToReferences.OrderBy(r => r.Start))
                    {
                        // The loop covers the reference's start through its start plus the
                        // sequence length.
                        for (int i = (int)reference.Start, len = (int)(reference.Start + sequence.GetLength()); i <= len; i++)
                        {
                            foreach (var note in sequence.Notes)
                            {
                                int delta = i - deltaOld;
                                // Note positions are shifted by the reference's start, so a note
                                // at 2 in a pattern placed at 16 turns on at tick 18.
                                int iStart = (int)(note.Start + reference.Start);
                                int iEnd = (int)(note.Length + iStart);
                                if (iStart == i)
                                {
                                    track.Events.Add(new MidiSharp.Events.Voice.Note.OnNoteVoiceMidiEvent(delta, 0, note.NoteKey, note.Velocity));
                                    deltaOld = i;
                                }
                                if (iEnd == i)
                                {
                                    track.Events.Add(new MidiSharp.Events.Voice.Note.OffNoteVoiceMidiEvent(delta, 0, note.NoteKey, note.Velocity));
                                    deltaOld = i;
                                }
                            }
                        }
                    }
                    track.Events.Add(new MidiSharp.Events.Meta.EndOfTrackMetaMidiEvent(0));
                }
            }
        }

        /// <summary>
        /// These are the choices of the "Export type" setting; SaveSong uses the value to pick
        /// between writing bare patterns and writing them at their song positions.
        /// </summary>
        enum ExportMidiType
        {
            PatternsOnly_MultiTrack,
            Song_MultiTrack,
        }
    }
}
