/*
 * Runs the core's user-facing jobs end to end. Each test builds a fresh CoreRig, which starts a
 * real RaltaToCore on a temporary folder with scripted dialogs. The test then calls
 * InterfaceController methods and checks the sequencer, the undo stack and the files on disk. Work
 * that finishes on the core's pool or GUI timer is awaited with the rig's Drain, Pump or Saving
 * before any assert, so each step runs in the order call, wait, assert. The SoundEngine collection
 * stops these tests from running in parallel with other test classes in the same collection.
 */
using System.IO;
using System.Linq;
using RaltaTo.Core.Album;
using SharpDepend;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using ValraVo.DspPlugins.Synthesizers;
using Xunit;

namespace ValraVo.Tests.Core
{
    /// <summary>The core's jobs as a front end drives them through RaltaToCore and its InterfaceController.</summary>
    [Collection("SoundEngine")]
    public class CoreJobTests
    {
        [Fact]
        public void NewAlbumWithSongIsCreatedOnDisk()
        {
            // Disposing the rig deletes its temporary folder, so every file check has to happen
            // inside the using block.
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("First");

                var album = rig.Core.CurrentAlbum;
                Assert.Equal("First", album.Filename);
                // Assert.Single returns the album's only song, which must be the very object the
                // core holds as current.
                Assert.Same(rig.Core.CurrentSong, Assert.Single(album.Songs));
                Assert.Equal("First", rig.Core.CurrentSong.SongName);
                // The album file and the song's folder both sit under docs/Albums, the folder
                // CoreRig maps document paths into.
                Assert.True(File.Exists(rig.Path2("docs/Albums/First.zssln")));
                Assert.True(File.Exists(rig.Path2("docs/Albums/First/First.zssong")));
                Assert.Equal("Default", Assert.Single(rig.Core.SoundEngine.Sequencer.Tracks).Name);
                Assert.Equal("Default", Assert.Single(rig.Core.SoundEngine.Sequencer.Patterns).Name);
            }
        }

        [Fact]
        public void PatternIsAddedAsAPresetUnderTheNameGivenAndNotWhenCancelled()
        {
            using (var rig = new CoreRig())
            {
                Pattern pattern = rig.Core.SoundEngine.Sequencer.Patterns[0];
                string presets = rig.Path2("docs/PatternPresets/Default");
                rig.IC.AddToPreset(pattern);
                // InputAs is still null, so TestDialogs cancels the name prompt and this first
                // AddToPreset must write nothing. The check also passes when the preset folder was
                // never created.
                Assert.False(Directory.Exists(presets) && Directory.GetFiles(presets).Any());

                // Once the prompt has an answer, the preset is saved under that name with the
                // .zspattern extension. Single also shows that the cancelled call left nothing
                // behind.
                rig.Dialogs.InputAs = "Groove";
                rig.IC.AddToPreset(pattern);
                Assert.Equal("Groove.zspattern", Path.GetFileName(Assert.Single(Directory.GetFiles(presets))));
            }
        }

        [Fact]
        public void SongExportedAsASongFileIsWrittenThereAndTheAlbumsSongIsLeftAsSaved()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Bars");
                string albumSong = rig.Path2("docs/Albums/Bars/Bars.zssong");
                // The album's song file is read before the edit, so the later comparison shows
                // that the export did not resave it.
                string saved = File.ReadAllText(albumSong);
                rig.IC.CreateTrack("Lead", "Modulizer");

                string exported = rig.Path2("docs/Lead.zssong");
                // SaveAlbum with an explicit path must write the current song there instead of
                // over the album. The write completes on the pool, hence the Drain before reading.
                rig.IC.SaveAlbum(rig.Core.CurrentAlbum, exported);
                rig.Drain();

                // The new track's name appearing in the exported file shows that the unsaved edit
                // went into it.
                Assert.Contains("Lead", File.ReadAllText(exported));
                Assert.Equal(saved, File.ReadAllText(albumSong));
            }
        }

        [Fact]
        public void FifthTrackIsRefusedInTheDemo()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Demo");
                // The new album already has its Default track, so tracks 2 to 4 bring the count to
                // four, and each must be accepted.
                for (int i = 2; i <= 4; i++)
                    Assert.NotNull(rig.IC.CreateTrack("Track " + i, "Modulizer"));

                // The fifth is refused with null. The demo message is found in TestDialogs.Shown,
                // which records every message shown.
                Assert.Null(rig.IC.CreateTrack("Track 5", "Modulizer"));
                Assert.Equal(4, rig.Core.SoundEngine.Sequencer.Tracks.Count);
                Assert.Contains(rig.Dialogs.Shown, m => m.Contains("demo version"));
            }
        }

        [Fact]
        public void EditsAreUndoneAndRedoneStepByStep()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Edits");
                var ic = rig.IC;
                var sequencer = rig.Core.SoundEngine.Sequencer;
                var undo = rig.Core.UndoRedo;

                // Each controller edit below should form one undo step, so each Undo/Redo pair
                // checks that single step in isolation.
                Track track = ic.CreateTrack("Lead", "Modulizer");
                Pattern pattern = ic.CreatePattern("Verse");
                ic.SelectedTrack = track;
                ic.SelectedPattern = pattern;
                // Pump with an always-true condition skips its loop but still fires the GUI timer
                // once, letting timer work from the selection changes run.
                rig.Pump(() => true);
                Assert.Contains(track, sequencer.Tracks);
                Assert.Contains(pattern, sequencer.Patterns);

                // Notes: add, copy/paste, cut, remove.
                Sequence sequence = sequencer.CreateSequence(track, pattern);
                // The arguments are start 0, length 120, key 60 and velocity 100. The order is
                // borne out by the saved-album test's asserts.
                Note note = ic.AddNote(sequence, 0, 120, 60, 100);
                Assert.Single(sequence.Notes);
                undo.Undo();
                Assert.Empty(sequence.Notes);
                undo.Redo();
                Assert.Equal(60, Assert.Single(sequence.Notes).NoteKey);

                // Note copy, paste and cut act on the piano-roll editor's selection, so the
                // selection is set through its SelectorHandler first.
                var notes = rig.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler;
                notes.SetSelect(sequence.Notes.ToList());
                ic.CopySelectedNotes();
                ic.PasteSelectedNotes();
                // Pasting the one copied note gives two, and a single Undo removes only the pasted
                // one.
                Assert.Equal(2, sequence.Notes.Count);
                undo.Undo();
                Assert.Single(sequence.Notes);
                undo.Redo();
                Assert.Equal(2, sequence.Notes.Count);

                // Paste leaves the pasted notes selected, as the next test relies on, so both
                // notes are selected again before cutting them in one undoable step.
                notes.SetSelect(sequence.Notes.ToList());
                ic.CutSelectedNotes();
                Assert.Empty(sequence.Notes);
                undo.Undo();
                Assert.Equal(2, sequence.Notes.Count);

                // RemoveNote takes the sequence along with the note. Redo after Undo removes the
                // note again.
                ic.RemoveNote(sequence.Notes[0], sequence);
                Assert.Single(sequence.Notes);
                undo.Undo();
                Assert.Equal(2, sequence.Notes.Count);
                undo.Redo();
                Assert.Single(sequence.Notes);

                // References: add, copy/paste, cut.
                Reference reference = ic.CreateReference(pattern, 480, 480, 1);
                Assert.Contains(reference, sequencer.References);
                undo.Undo();
                Assert.DoesNotContain(reference, sequencer.References);
                undo.Redo();
                // Later reference checks are made relative to this count rather than to a fixed
                // number.
                int references = sequencer.References.Count;

                // References are selected in the track area's editor, which has its own selector
                // apart from the piano roll's. Only references to this pattern are picked.
                var refs = rig.Core.TrackAreaManager.Editor.SelectorHandler;
                refs.SetSelect(sequencer.References.Where(r => r.ReferencedToPattern == pattern).ToList());
                ic.CopySelectedReferences();
                ic.PasteSelectedReferences();
                Assert.Equal(references + 1, sequencer.References.Count);
                undo.Undo();
                Assert.Equal(references, sequencer.References.Count);

                refs.SetSelect(sequencer.References.Where(r => r.ReferencedToPattern == pattern).ToList());
                ic.CutSelectedReferences();
                // Cutting removes exactly one reference. Once the paste was undone, only the
                // reference created above points at this pattern.
                Assert.Equal(references - 1, sequencer.References.Count);
                undo.Undo();
                Assert.Equal(references, sequencer.References.Count);

                // Make unique: the reference gets a pattern of its own with the notes and events.
                Event animation = sequencer.CreateEvent();
                // An animated event is added to the shared pattern so the unique copy can be
                // checked for events as well as notes.
                animation.CreateTestAnimation();
                pattern.AddEvent(animation);
                ic.MakeUniqueReference(reference);
                // The new pattern is found through the reference still starting at 480 whose
                // pattern is no longer the shared one.
                Pattern unique = sequencer.References.Single(r => r.Start == 480 && r.ReferencedToPattern != pattern).ReferencedToPattern;
                // The single note left after the removal above, and the animation's point count,
                // must both carry over to the copy.
                Assert.Single(unique.Sequences.Single().Notes);
                Assert.Equal(animation.Points.Count, Assert.Single(unique.Events).Points.Count);

                // Track and pattern removal.
                ic.RemovePattern(pattern);
                ic.RemoveTrack(track);
                // The removals are checked only after Pump has fired the GUI timer, so anything
                // they queued there has run.
                rig.Pump(() => true);
                Assert.DoesNotContain(pattern, sequencer.Patterns);
                Assert.DoesNotContain(track, sequencer.Tracks);
            }
        }

        /// <summary>Cut notes ten bars apart are pasted with the first at the view's centre and their spacing kept.</summary>
        [Fact]
        public void CutNotesArePastedAtTheViewsCentreTheirSpacingKept()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Cut");
                var ic = rig.IC;
                Track track = ic.CreateTrack("Lead", "Modulizer");
                Pattern pattern = ic.CreatePattern("Verse");
                ic.SelectedTrack = track;
                ic.SelectedPattern = pattern;
                rig.Pump(() => true);
                Sequence sequence = rig.Core.SoundEngine.Sequencer.CreateSequence(track, pattern);
                // Two notes are placed, the first at 960 and the second 38400 later.
                ic.AddNote(sequence, 960, 120, 60, 100);
                ic.AddNote(sequence, 960 + 38400, 120, 62, 100);
                var roll = rig.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager;
                roll.Editor.SelectorHandler.SetSelect(sequence.Notes.ToList());

                ic.CutSelectedNotes();
                ic.PasteSelectedNotes();

                // The pasted notes are read back from the editor's selection and sorted by start,
                // so index 0 is the earlier note.
                Note[] pasted = roll.Editor.SelectorHandler.SelectedObjects.OfType<Note>().OrderBy(n => n.Start).ToArray();
                var view = roll.GetCameraBound(false);
                // The first note must land on the horizontal centre of the piano roll's camera
                // bounds, snapped with the track area's Snap.
                Assert.Equal(rig.Core.TrackAreaManager.Snap(view.CenterX), pasted[0].Start);
                // The gap between the notes must stay 38400: a note that sat at 960 + 38400 now
                // lands 38400 after the first pasted note.
                Assert.Equal(38400, pasted[1].Start - pasted[0].Start);
            }
        }

        /// <summary>
        /// Tools → Create animation from last parameter on the Modulizer (No adds nothing; Yes one pattern, holding the event), then a program saved
        /// for it is used from the program finder: it loads, and the animation follows the
        /// parameter the Modulizer makes anew.
        /// </summary>
        [Fact]
        public void ProgramOfAnAnimatedSynthesizerLoadsAndTheAnimationFollowsItsParameter()
        {
            using (var rig = new CoreRig())
            {
                BaseDspPluginInstance modulizer = rig.Core.SoundEngine.Sequencer.Tracks[0].DspSynthesizer;
                // The amplitude change is made with ChangedByUser set, so it counts as the last
                // parameter for the animation job. The flag is then cleared so later value changes
                // don't count.
                modulizer.ChangedByUser = true;
                modulizer.FindParameter("Amplitude").RawValue = 0.3;
                modulizer.ChangedByUser = false;
                int patterns = rig.Core.SoundEngine.Sequencer.Patterns.Count;
                rig.Dialogs.Answer = DialogButtonResult.No;
                rig.IC.CreateAnimationFromLastParameter();
                Assert.Equal(patterns, rig.Core.SoundEngine.Sequencer.Patterns.Count);
                rig.Dialogs.Answer = DialogButtonResult.Yes;
                rig.IC.CreateAnimationFromLastParameter();
                Assert.Equal(patterns + 1, rig.Core.SoundEngine.Sequencer.Patterns.Count);
                // The program is saved with Amplitude at 0.3. Moving it to 0.9 afterwards lets the
                // test see that loading restores 0.3.
                rig.IC.SaveUserProgram(modulizer, "Quiet");
                modulizer.FindParameter("Amplitude").RawValue = 0.9;
                // This refreshes the plugin's Programs list so the saved Quiet program can be
                // found by name.
                rig.IC.LoadUserProgramsMeta(modulizer);

                modulizer.Programs.Single(p => p.Name == "Quiet").UseProgram();

                Assert.DoesNotContain(rig.Dialogs.Shown, m => m.Contains("Unable to load program"));
                ParameterProperties amplitude = modulizer.FindParameter("Amplitude");
                // The value is compared to six decimal places because RawValue is a double.
                Assert.Equal(0.3, amplitude.RawValue, 6);
                // Assert.Same requires the event's single parameter to be the very object
                // FindParameter returns after the load, not an equal copy.
                Assert.Same(amplitude, rig.Core.SoundEngine.Sequencer.Patterns.SelectMany(p => p.Events).Single().Parameters.Single());
            }
        }

        [Fact]
        public void SavedAlbumOpensWithTheSameContent()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Kept");
                var ic = rig.IC;
                var sequencer = rig.Core.SoundEngine.Sequencer;
                Track track = ic.CreateTrack("Bass", "Modulizer");
                Pattern pattern = ic.CreatePattern("Intro");
                ic.AddNote(sequencer.CreateSequence(track, pattern), 240, 120, 64, 90);
                ic.CreateReference(pattern, 960, 480, 2);
                ic.Tempo = 140;
                ic.SaveAlbum();
                // FromAlbumFilePath is the saved album file, which is reopened below.
                string path = rig.Core.CurrentAlbum.FromAlbumFilePath;

                bool loaded = false;
                // The handler is attached before OpenAlbum so a load that completes during the
                // call is not missed.
                ic.OnSongLoaded += () => loaded = true;
                ic.OpenAlbum(path);
                rig.Pump(() => loaded);

                Assert.Equal("Kept", rig.Core.CurrentAlbum.Filename);
                Assert.Equal("Kept", Assert.Single(rig.Core.CurrentAlbum.Songs).SongName);
                // The tempo set through the controller must come back through the sequencer's Time
                // after the reload.
                Assert.Equal(140, rig.Core.SoundEngine.Sequencer.Time.Tempo);
                Track bass = Assert.Single(sequencer.Tracks, t => t.Name == "Bass");
                Assert.Equal("Modulizer", bass.DspSynthesizer.Name);
                Pattern intro = Assert.Single(sequencer.Patterns, p => p.Name == "Intro");
                Note note = Assert.Single(Assert.Single(intro.Sequences, q => q.ReferencedToTrack == bass).Notes);
                // The tuple compares all four note values at once: start and length are doubles,
                // key and velocity are ints.
                Assert.Equal((64, 240.0, 120.0, 90), (note.NoteKey, note.Start, note.Length, note.Velocity));
                Reference reference = Assert.Single(sequencer.References, r => r.ReferencedToPattern == intro);
                Assert.Equal((960.0, (short)2), (reference.Start, reference.TrackStationIndex));
            }
        }

        /// <summary>
        /// An album whose first song has an audio track (an AudioSample playing the album's wav) is
        /// saved as a new name and the old album's folder deleted: the copy opens, and its first
        /// song, copied from the old folder, plays the copy's one sample.
        /// </summary>
        [Fact]
        public void AlbumSavedAsANewNameStandsOnItsOwnAndItsSongPlaysItsSample()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Bars");
                string wav = rig.Path2("kick.wav");
                // The wav is written at the rig's root, outside the album, at the engine's sample
                // rate, using the DSP tests' helper.
                File.WriteAllBytes(wav, ValraVo.Tests.Dsp.BuiltInDspTests.Wav(rig.Core.SoundEngine.SoundEngineContext.SampleRate));
                rig.IC.GetAudioPatternFrom(new FileItem(wav, null, rig.Core.Library));
                rig.IC.SaveAlbum();
                rig.Saving(() => rig.IC.SaveAddSong("Chorus"));
                // Setting SaveAs before the dialog makes TestDialogs return that path as the new
                // album file.
                rig.Dialogs.SaveAs = rig.Path2("docs/Albums/BarsCopy.zssln");
                rig.Saving(() => rig.IC.ShowSaveAlbumDialog(rig.Core.FileSystem.CurrentDevice));
                // Deleting the original folder and file means the reopened copy can only work from
                // its own folder.
                Directory.Delete(rig.Path2("docs/Albums/Bars"), true);
                File.Delete(rig.Path2("docs/Albums/Bars.zssln"));

                bool loaded = false;
                rig.IC.OnSongLoaded += () => loaded = true;
                rig.IC.OpenAlbum(rig.Dialogs.SaveAs);
                rig.Pump(() => loaded);

                Assert.Equal("Bars", rig.Core.CurrentSong.SongName);
                ContentFile kick = Assert.Single(rig.Core.CurrentAlbum.Paths.OfType<ContentFile>());
                Assert.Equal(rig.Path2("docs/Albums/BarsCopy/kick.wav"), kick.ReadPath);
                var sample = (AudioSample)rig.Core.SoundEngine.Sequencer.Tracks.Single(t => t.DspSynthesizer is AudioSample).DspSynthesizer;
                Assert.Same(kick, sample.FilePath);
                // A note is pressed and one buffer processed. Any non-zero sample in the first
                // channel shows that the copied wav's data was read.
                sample.PressNote(48, 127, 0);
                sample.ProcessOutput();
                Assert.Contains(sample.GetProcessedOutput().Channels[0].Samples, s => s != 0);
            }
        }

        [Fact]
        public void AnotherSongOfTheAlbumLoadsWithItsOwnTracks()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Two");
                // The first song is kept before SaveAddSong makes the second one current, where
                // the Lead track then goes.
                Song first = rig.Core.CurrentSong;
                rig.Saving(() => rig.IC.SaveAddSong("Second"));
                rig.IC.CreateTrack("Lead", "Modulizer");
                rig.IC.SaveAlbum();

                bool loaded = false;
                rig.IC.OnSongLoaded += () => loaded = true;
                rig.IC.LoadSong(first);
                rig.Pump(() => loaded);

                Assert.Same(first, rig.Core.CurrentSong);
                // After loading, only the first song's Default track may be present, without the
                // Lead track that belongs to the second song.
                Assert.Equal("Default", Assert.Single(rig.Core.SoundEngine.Sequencer.Tracks).Name);
            }
        }

        /// <summary>
        /// Stop while recording, with the audio thread inside a buffer (holding SoundLocker, as
        /// AudioManager_OnBufferUpdate does while it goes through the takes): the takes are
        /// handed back only when the buffer is done.
        /// </summary>
        [Fact]
        public void StoppingARecordingWaitsForTheAudioBufferInProgress()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Take");
                var engine = rig.Core.SoundEngine;
                // The master channel is made recordable before recording starts.
                engine.Mixerboard.MasterMixerChannel.IsRecordable = true;
                rig.IC.Record();
                engine.Record(); // the Start record window's button
                rig.IC.Play();
                // After record and play, the take in progress is the one disabled reference.
                Reference take = engine.Sequencer.References.Single(r => !r.Enabled);

                var stop = new System.Threading.Thread(rig.IC.Stop);
                // Holding SoundLocker stands for the audio thread being mid-buffer. Stop runs on
                // another thread and must not enable the take within a second.
                lock (global::SoundEngine3.SoundEngine.SoundLocker)
                {
                    stop.Start();
                    Assert.False(System.Threading.SpinWait.SpinUntil(() => take.Enabled, 1000));
                }
                // Once the lock is released, Stop completes and the take is enabled.
                stop.Join();
                Assert.True(take.Enabled);
            }
        }

        [Fact]
        public void RemovingTheCurrentSongKeepsTheAlbumToSave()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Two");
                var album = rig.Core.CurrentAlbum;
                rig.Saving(() => rig.IC.SaveAddSong("Second"));

                // The removal runs through Saving so the pool work it posts is drained twice
                // before the explicit save.
                rig.Saving(() => rig.IC.RemoveSong(rig.Core.CurrentSong));
                rig.IC.SaveAlbum();

                Assert.Same(album, rig.Core.CurrentAlbum);
                // The album file saved afterwards must no longer name the removed song.
                Assert.DoesNotContain("Second", File.ReadAllText(album.FromAlbumFilePath));
            }
        }

        /// <summary>
        /// Library folders are kept in storage: a removed one leaves the others there, and one that
        /// is gone from the disk by the next start is passed over.
        /// </summary>
        [Fact]
        public void LibraryFoldersKeptAreLoadedAgainWithoutTheRemovedOrTheMissingOne()
        {
            using (var rig = new CoreRig())
            {
                string[] folders = { rig.Path2("docs/A/"), rig.Path2("docs/B/"), rig.Path2("docs/C/") };
                foreach (string folder in folders)
                    Directory.CreateDirectory(folder);
                // Both LibraryManager instances share one in-memory storage node, so the second
                // reads what the first stored, as a restart would.
                var storage = new global::SharpDepend.Storage.CustomNode();
                var library = new LibraryManager(rig, storage);
                foreach (string folder in folders)
                    library.AddPath(folder);

                library.RemovePath(folders[0]);
                // Folder C is deleted from disk after being stored, so loading must pass over a
                // stored path that no longer exists.
                Directory.Delete(folders[2]);
                var next = new LibraryManager(rig, storage);
                next.LoadStorage();
                // Paths are filled after LoadStorage returns, so the test pumps until one appears
                // or 10 s pass.
                rig.Pump(() => next.Paths.Count > 0);

                Assert.Equal(folders[1], Assert.Single(next.Paths).Path);
            }
        }
    }
}
