/*
 * Imports a .mid file into the sound engine's sequencer. OpenSong parses the file into a
 * HumanReadableMidi map and copies its tempo. Each track that has notes becomes a sequencer track,
 * pattern, sequence and reference at time zero, with note times rescaled to the sequencer's
 * resolution. Notes are sorted and references set to automatic length only after all tracks are
 * built.
 */
using System;
using System.IO;
using SteganoMidi;
using SoundEngine3;
using static SharpDepend.Manager;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;

namespace MidiFormats
{
	public class MidiExporterImporterFormat : BaseImportFormat
	{
		public MidiExporterImporterFormat ()
		{
		}

		#region IFormat implementation

		public override string[] AlbumFilenameType {
			get {
				return new string[] {
				};
			}
		}

		public override string AlbumFormatName {
			get {
				return string.Empty;
			}
		}

		public override string[] SongFilenameType {
			get {
				return new string[] {
					".mid",
				};
			}
		}

		public override string SongFormatName {
			get {
				return "MIDI";
			}
		}

		public override Version FormatVersion {
			get {
				return new Version(1, 0, 0,0);
			}
		}

		/// <summary>
		/// Accepts any stream without reading it, so every file offered is treated as MIDI.
		/// </summary>
		public override bool FileSupported (Stream stream)
		{
			return true;
		}

		public override void OpenAlbum (string path, AlbumSolutionFile root, FormatProgress progress)
		{
			throw new NotImplementedException ();
		}

		public override void OpenSong (Song song, FormatProgress progress)
		{
			string path = song.FilePath;

			MidiFileReader reader = new MidiFileReader ();

			string mode;
			int division;
			long length;

			HumanReadableMidi _midiMap = new HumanReadableMidi ();

			using (Stream stream = FileManager.OpenFile (path)) {
				reader.ReadFile (stream, out mode, out division, out length, _midiMap);
			}

			int trackCount = _midiMap.Tracks.Count;

			List<Sequence> addedSequenceList = new List<Sequence> ();
			List<Reference> referenceList=new List<Reference>();
			List<Pattern>  addedPatternList=new List<Pattern>();
			// Converts file ticks to sequencer ticks: with a resolution of 960 and a file division
			// of 480 the factor is 2, so a note at tick 240 starts at 480.
			double timeFactor=base.Context.SoundEngine.Sequencer.Time.PpqResolution/_midiMap.Division;

			base.Context.SoundEngine.Sequencer.Time.Tempo = _midiMap.Tempo;
			// Starts at -1 so the first kept track gets station index 0, and tracks that are
			// skipped take no index.
			short counter = -1;
			// fill pattern
			foreach (PatternDataMap _mapData in _midiMap.Tracks) {
				// Tracks with no notes create no track, pattern, sequence or reference.
				if (_mapData.Notes.Count == 0)
					continue;

				Track newTrack = base.Context.SoundEngine.Sequencer.CreateTrack (_mapData.Name);
				// Each track gets its own instance of the first available synthesizer, routed
				// straight to the master mixer channel.
				newTrack.DspSynthesizer = base.Context.SoundEngine.DspPluginManager.CreateDspInstance (base.Context.SoundEngine.DspPluginManager.AvailableDspSynthesizers [0]);
				newTrack.DspSynthesizer.MixerChannel = base.Context.SoundEngine.Mixerboard.MasterMixerChannel;
				Pattern newPattern = base.Context.SoundEngine.Sequencer.CreatePattern (_mapData.Name);
				addedPatternList.Add (newPattern);
				Sequence seq = base.Context.SoundEngine.Sequencer.CreateSequence (newTrack,newPattern);

				Reference reference = base.Context.SoundEngine.Sequencer.CreateReference (newPattern);
				base.Context.SoundEngine.Sequencer.AddReference (newPattern, reference);
				reference.Start = 0.0;
				reference.TrackStationIndex = ++counter;
				referenceList.Add(reference);


				addedSequenceList.Add (seq);

				foreach (MidiDataMap _midinote in _mapData.Notes) {
					Note _note = base.Context.SoundEngine.Sequencer.CreateNote ();
					_note.Start = _midinote.Start*timeFactor;
					_note.Length = _midinote.Length*timeFactor; 
					_note.NoteKey = _midinote.NoteKey;
					_note.Velocity = _midinote.Velocity;
					seq.AddNote (_note);
					// A note whose scaled length is zero is stretched to one sequencer tick.
					if (_note.Length == 0)
						_note.Length = 1;
				}

			}


			// Sorting runs once all notes are in, because notes are added in the order the track
			// map lists them.
			foreach (Sequence seq in addedSequenceList) {
				seq.SortNotes ();
			}
			foreach (Reference reference in referenceList) {
				reference.AutoJustifyLength=true;
			}
		}
		#endregion
	}
}
