/*
 * Connects the editing UI to the sound engine's sequencer and mixer. Edits to notes, references,
 * patterns, tracks, mixer channels and effects are either wrapped in undo commands or applied
 * directly, and the host UI interfaces are told about each change. Work started on other threads
 * reaches the UI through two queues that Core_OnGUIUpdate drains: InvokeNowOrLater runs at once on
 * the context thread, and InvokeLater always waits for the next update. Opening and saving albums
 * and songs run on the core pool, between BeginOpenOrSave and EndOpenOrSave, which turn off undo,
 * confirmations, default-object creation and the trial limits. Recording creates a disabled audio
 * reference for each recordable channel, lengthens it on every audio buffer, and enables it when
 * the take ends.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using SharpDepend.Classes;
using static SharpDepend.Manager;

using SoundEngine3;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI;
using SoundEngine3.SequenceContent;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Storage.FileSystemStorage.BuiltInPlugins;
using RaltaTo.Core.Utils;

using ValraVo.ApplicationInterface;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspHost;
using ValraVo.DspPlugins;
using ValraVo.Graphics.Manager;
using ValraVo.Languages;
using ValraVo.Misc;
using ValraVo.Network;
using ValraVo.Network.Messages;
using ValraVo.Network.WebServices;
using ValraVo.PageControls;
using ValraVo.Utils;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace ValraVo
{
	public class InterfaceController
	{
		/// <summary>
		/// One note-trigger listener per visible pattern. CreatePattern adds it on the context
		/// thread and RaiseOnPatternRemoved takes it out again, so this map and mNoteTriggerManager
		/// always hold the same listeners.
		/// </summary>
		private Dictionary<Pattern, NoteTriggerManager.NoteTriggerListener> mPatternListerner = new Dictionary<Pattern, NoteTriggerManager.NoteTriggerListener>();
		/// <summary>
		/// One note-trigger listener per track, added in RaiseOnCreatedTrack.
		/// RemoteTrackSignalListener reads it with the indexer, which throws KeyNotFoundException
		/// for a track that was never given a listener.
		/// </summary>
		private Dictionary<Track, NoteTriggerManager.NoteTriggerListener> mTracksListerner = new Dictionary<Track, NoteTriggerManager.NoteTriggerListener>();
		/// <summary>
		/// Channel picked in ShowAddEffect. It is kept here until the DSP finder calls
		/// AddedEffectCallback, which clears it whether or not an effect was chosen.
		/// </summary>
		private MixerChannel mAddToChannel;

		/// <summary>
		/// Normalised path of the temporary startup album. SaveAlbum(Action) compares the current
		/// album's path with it and shows a save dialog instead of overwriting that file.
		/// </summary>
		private string StartupAlbumPath;
		/// <summary>
		/// Album path to write again once the file system has been switched back to the default
		/// device. BeginResetToLocalFileSystem sets it before each save, the save-to-local dialog
		/// sets it to the chosen file, and EndResetToLocalFileSystemIfNessesary clears it.
		/// </summary>
		private string mBeginResetToLocalFileSystem_albumPath;

		/// <summary>
		/// Receives MIDI messages from the sequencer and is updated on every GUI update, which
		/// calls the pattern and track signal callbacks.
		/// </summary>
		private NoteTriggerManager mNoteTriggerManager;

		/// <summary>
		/// Snapshots taken at copy or cut time. Paste reads them without clearing them, so pasting
		/// again creates the same notes again.
		/// </summary>
		private List<NoteSnapshot> mCopiedNotes = new List<NoteSnapshot>();
		private List<ReferenceSnapshot> mCopiedReferences = new List<ReferenceSnapshot>();
		/// <summary>
		/// Placement state shared by copy and paste. Because it is a struct held in a field, the
		/// assignments below change it in place.
		/// </summary>
		private PastObjectInfo mPastReferencesInfo;
		private PastObjectInfo mPastNotesInfo;
		private IValraVoApplication mApplication;

		/// <summary>
		/// Template songs shown by the new-song window. The list is rebuilt each time that window
		/// is initialised.
		/// </summary>
		private List<Song> mInitializedSongTemplates = new List<Song>();

		/// <summary>
		/// Set when a quit starts. A second Quit returns false until the user answers No to the
		/// quit dialog.
		/// </summary>
		private bool mIsQuiting;
		/// <summary>
		/// Actions queued from other threads by InvokeNowOrLater. They are held back while
		/// PauseInvokeNowOrLater is true.
		/// </summary>
		private Queue<Action> mQueueGuiDelegates;
		/// <summary>
		/// Actions queued by InvokeLater. Core_OnGUIUpdate drains them on every update, even while
		/// paused.
		/// </summary>
		private Queue<Action> mQueueGuiDelegatesOnlyLater;
		private Pattern mSelectedPattern;
		private Track mSelectedTrack;
		private PatternGroup mSelectedPatterGroup;

		/// <summary>
		/// Trial limits. Each create path refuses a new object once this many already exist and the
		/// licence is not the full version.
		/// </summary>
		internal const int PATTERN_COUNT_IN_TRIAL = 4;
		internal const int TRACK_COUNT_IN_TRIAL = 4;
		internal const int MIXERCHANNEL_COUNT_IN_TRIAL = 4;

		/// <summary>
		/// True only between BeginOpenOrSave and EndOpenOrSave. It lifts the trial limits in
		/// CreateTrack, CreateMixerChannel, CreatePatternVersionValidation and IsDemoBlocking, so a
		/// loaded project may hold more objects than the trial allows.
		/// </summary>
		private bool mTemporaryLicensed;
		/// <summary>
		/// Name registries that keep track, pattern and channel names unique. A name is added on
		/// create or rename and removed on delete or rename, so every create path must go through
		/// them.
		/// </summary>
		private UniqueNameCorrector mUniqueTrackNames;
		private UniqueNameCorrector mUniquePatternNames;
		private UniqueNameCorrector mUniqueMixerChannelNames;

		private Pattern mPatternHovered;
		private Track mTrackHovered;
		private MixerChannel mLastSelectedChannel;
		/// <summary>
		/// Animation currently showing a user message, or null when none is running. Notify reuses
		/// it, and UserInfoTicks sets it back to null when it finishes.
		/// </summary>
		private CurrentAnimation<string> mCurrentUserInfoMessage;

		/// <summary>
		/// Handshake between the pool thread in OpenAlbumOrSongInternal and the action it queues
		/// for the context thread. It is volatile so the spin loop sees the change made by the
		/// other thread.
		/// </summary>
		private volatile bool waiting;
		/// <summary>
		/// References currently being recorded. They stay disabled while recording, are lengthened
		/// on every buffer update, and are enabled and cleared when the take finishes.
		/// </summary>
		private List<Reference> mRecordedReferences;
		/// <summary>
		/// Content files made for recorded takes. FinishRecordedReferences adds them to the library
		/// and then clears the list.
		/// </summary>
		private List<ContentFile> mRecordingContentFiles;
		/// <summary>
		/// Counter for "Recorded N" track names. It only grows, so names stay distinct between
		/// takes.
		/// </summary>
		private int mRecordedIndex;
		/// <summary>
		/// Hands out unique output file names for recordable sources. It is cleared each time the
		/// sources are prepared.
		/// </summary>
		private UniqueNameCorrector mRecordedOutputFilenames = new UniqueNameCorrector();

		public event Action OnSongLoaded;
		public event Action OnSavedAlbum;

		/// <summary>
		/// Saves the DSP's current state as a named program file under the per-DSP Programs folder.
		/// If the program finder window is open, it is refreshed afterwards.
		/// </summary>
		public void SaveUserProgram(BaseDspPluginInstance dsp, string programName)
		{
			if (dsp == null)
				throw new ArgumentNullException("dsp");

			if (programName == null)
				throw new ArgumentNullException("programName");

			// A null name is a caller error and throws. A blank name is a user error and only
			// shows a warning.
			if (string.IsNullOrWhiteSpace(programName))
			{
				DialogManager.Show("Can not save a program with an empty name.", "Program", DialogIcon.Warning);
				return;
			}

			string Folder = mApplication.GetNativeDocumentPath(@"Programs//" + dsp.Name);

			FileUtils.CreateFolderIfNotExist(Folder);

			string path = Folder + "/" + programName + ".zsprogram";
			// An existing program file is never overwritten. The user sees an error and nothing is
			// written, but the finder refresh below still runs.
			if (FileManager.PathExist(path))
			{
				DialogManager.Show("'" + programName + "' already exist.", "Program", DialogIcon.Error);
			}
			else
			{
				StaticMethodsBaseDspPluginInstance.SaveUserProgram(dsp, path);
			}

			// The refresh happens whether or not a file was written. LoadUserProgramsMeta
			// registers only files it does not know yet, so running it again adds nothing twice.
			IWindowBase window;
			IWindowProgramFinder programFinder = mApplication.Core.Windows.GetWindow<IWindowProgramFinder>(out window);
			if (window.IsOpen)
			{
				LoadUserProgramsMeta(dsp);
				programFinder.Controller.SelectedDsp = dsp;
			}
		}

		/// <summary>
		/// Linear search over every parameter of every event in every pattern, comparing by
		/// reference. It returns on the first match, and returns false when there are no patterns.
		/// </summary>
		public bool ParameterIsAnimated(ParameterProperties parameter)
		{
			foreach (Pattern pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
				foreach (SoundEngine3.SequenceContent.Event e in pattern.Events)
				{
					foreach (ParameterProperties testParameter in e.Parameters)
					{
						if (testParameter == parameter)
						{
							return true;
						}
					}
				}

			return false;
		}

		/// <summary>
		/// Replaces the selection with every object in the track area. Each object is cast to
		/// Reference, so any other object kind there throws InvalidCastException.
		/// </summary>
		public void SelectAllReferences()
		{
			mApplication.Core.TrackAreaManager.Editor.SelectorHandler.ClearSelection();
			// Walks the objects from the last to the first, so they are added to the selection in
			// reverse order.
			for (int i = mApplication.Core.TrackAreaManager.SequencerObjectCount() - 1; i >= 0; i--)
			{
				Reference newReference = (Reference)(mApplication.Core.TrackAreaManager.GetSequencerObject(i));
				mApplication.Core.TrackAreaManager.Editor.SelectorHandler.AddSelect(newReference);
			}
		}

		/// <summary>
		/// Same as SelectAllReferences, but for notes in the instrument area.
		/// </summary>
		public void SelectedAllNotes()
		{
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.ClearSelection();
			for (int i = mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.SequencerObjectCount() - 1; i >= 0; i--)
			{

				Note newNote = (Note)(mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.GetSequencerObject(i));
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.AddSelect(newNote);
			}
		}

		/// <summary>
		/// Turns every pattern playing in the pattern overview into track references. Each pattern
		/// is repeated across the cycle range on its own track row, and then stopped in the
		/// overview. All the references form one undo step.
		/// </summary>
		public void FillPlayingPatternsFromPatternOverview()
		{
			EmptyCommand command = new EmptyCommand("Fill playing patterns from pattern overview.");

			// The first row used is the last empty track index inside the cycle. Each further
			// pattern takes the next row.
			short trackIndex = mApplication.Core.SoundEngine.Sequencer.GetLastEmptyTrackIndexInsideCycled();
			for (int i = mApplication.Core.PatternGroups.CurrentPlayingPatterns.Count - 1; i >= 0; i--)
			{
				PatternInfo patternInfo = mApplication.Core.PatternGroups.CurrentPlayingPatterns[i];
				Pattern pattern = patternInfo.RealPattern != null ? patternInfo.RealPattern : patternInfo.DummyPattern;

				// Patterns that exist only in the overview are first added to the song, so the
				// references point at real sequencer patterns.
				if (!patternInfo.FromSong)
				{
					mApplication.Core.PatternGroups.AddPatternInternal(pattern);
				}

				double cycleStart = mApplication.Core.Time.CycleStartPosition;
				double cycleEnd = mApplication.Core.Time.CycleEndPosition;
				double start = 0;
				double end = 0;
				double length = 0;
				pattern.GetPositions(ref start, ref end, ref length);

				// The number of whole copies that fit in the cycle. For a cycle from 0 to 1536 and
				// a 384-tick pattern the count is 4, placed at 0, 384, 768 and 1152. A pattern
				// longer than the cycle gives 0, which is raised to one copy.
				int count = (int)((cycleEnd - cycleStart) / length);
				if (count == 0)
				{
					count = 1;
				}
				for (int j = 0; j < count; j++)
				{
					double tick = cycleStart + length * j;
					CreateReference(pattern, tick, length, trackIndex, command);
				}

				trackIndex++;
				mApplication.Core.PatternGroups.StopPattern(patternInfo, false);
			}

			mApplication.Core.PattarnOverviewManager.RefreshCurrentPatternGroup();

			// The references were only merged into the command. They run now, as a single undo
			// step, and only then does the camera move to fit them.
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
			mApplication.Core.TrackAreaManager.AnimateCameraToFillCycledObjects();
		}

		/// <summary>
		/// Adds an automation point through the undo stack. The point is read from the command
		/// after it has run.
		/// </summary>
		public EventPoint CreateEventPoint(Event inEvent, double tick, double value)
		{
			AddEventPointCommand command = new AddEventPointCommand(inEvent, tick, value);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
			return command.Point;
		}

		public void RemoveEventPoints(IEnumerable<EventPoint> eventPoints)
		{
			EmptyCommand command = new EmptyCommand("Removed event points");

			// Pending transforms in the event editor are committed first, so each removal captures
			// the points' current positions.
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.CommingTransformingSequenceObjects();

			foreach (EventPoint eventPoint in eventPoints)
			{
				RemoveEventPointCommand eventCommand = new RemoveEventPointCommand(eventPoint.Event, eventPoint);
				command.Merge(eventCommand);
			}

			// The selection is cleared before the removal runs, so no removed point is left
			// selected.
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.SelectorHandler.ClearSelection();

			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		#region FileSystem

		/// <summary>
		/// Loads all user programs meta information in object memory but do not load dynamicly since it is ObjectList type.
		/// The dynamic loaded object is used only in editors.<br/>
		/// <br/>
		/// User program binary data is not read at the end of this call.
		/// </summary>
		/// <param name="dsp"></param>
		internal void LoadUserProgramsMeta(BaseDspPluginInstance dsp)
		{
			// A null DSP throws. A DummyDsp has no program folder and is skipped silently.
			if (dsp == null)
				throw new ArgumentNullException("dsp");

			if (dsp is DummyDsp)
				return;

			// The folder is created if it is missing, so listing it never fails on a first run.
			string folder = mApplication.GetNativeDocumentPath("Programs/" + dsp.Name + "/");

			FileUtils.CreateFolderIfNotExist(folder);

			List<string> files = new List<string>(FileManager.ListFiles(folder));
			// Only files that are not yet registered and that belong to this DSP are added.
			// Calling this again therefore adds nothing twice.
			for (int i = files.Count - 1; i >= 0; i--)
			{
				string filename = files[i];
				if (!StaticMethodsBaseDspPluginInstance.UserProgramExist(dsp, filename))
				{
					bool forDsp = StaticMethodsBaseDspPluginInstance.IsUserProgramFileForDsp(dsp, filename);
					if (forDsp)
					{
						StaticMethodsBaseDspPluginInstance.AddUserProgram(dsp, mApplication, files[i]);
					}
				}
			}
		}


		public event Action<Track> OnTrackRemoved;
		public event Action<Track> OnTrackAdded;

		#endregion

		#region Permanent pattern playback

		/// <summary>
		/// Toggles permanent playback of the selected pattern. A playing pattern becomes idle, and
		/// any other state, including unknown ones, starts it playing.
		/// </summary>
		public void PermanentPlaySelectedPattern()
		{
			Pattern pattern = this.SelectedPattern;
			PermanentPatternStatus status = mApplication.Core.PatternGroups.GetSongPatternState(pattern);
			switch (status)
			{
				case PermanentPatternStatus.Playing:
					mApplication.Core.PatternGroups.IdleSongPattern(pattern);
					break;
				case PermanentPatternStatus.Stopped:
				case PermanentPatternStatus.Idle:
				default:
					mApplication.Core.PatternGroups.PlaySongPattern(pattern);
					break;
			}
		}

		public void PermanentStopSelectedPattern()
		{
			Pattern pattern = this.SelectedPattern;
			// The permanent timeline goes back to 0 on every stop request, even when the pattern
			// is already stopped.
			mApplication.Core.PatternGroups.SetPermanentPatternTimeline(0);
			switch (mApplication.Core.PatternGroups.GetSongPatternState(pattern))
			{
				case PermanentPatternStatus.Playing:
				case PermanentPatternStatus.Idle:
					mApplication.Core.PatternGroups.StopSongPattern(pattern);
					break;
			}
		}

		#endregion

		/// <summary>
		/// Asks for a preset name, then adds the pattern to the default group under that name.
		/// </summary>
		public void AddToPreset(Pattern pattern)
		{
			DialogManager.Input("Name of pattern", "Add pattern as preset", pattern.Name, DialogInputDialoigCallback, pattern);
		}

		/// <summary>
		/// Same, but success runs only when the dialog was confirmed, after the pattern has been
		/// added.
		/// </summary>
		public void AddToPreset(Pattern pattern, Action success)
		{
			DialogManager.Input("Name of pattern", "Add pattern as preset", pattern.Name, (bool success_, string input, object parameter) =>
			{
				DialogInputDialoigCallback(success_, input, parameter);

				if (success_)
				{
					success();
				}
			}, pattern);
		}

		/// <summary>
		/// The pattern is renamed to the entered text only while AddPattern reads it. Its own name
		/// is restored afterwards. A cancelled dialog adds nothing.
		/// </summary>
		private void DialogInputDialoigCallback(bool success_, string input, object parameter)
		{
			if (!success_)
				return;
			Pattern p = (Pattern)parameter;
			var patternGroup = mApplication.Core.PatternGroups.DefaultGroup;
			var oldName = p.Name;
			p.Name = input;
			mApplication.Core.PatternGroups.AddPattern(patternGroup, p);
			p.Name = oldName;
		}

		/// <summary>
		/// Runs an undo command that gives the reference its own pattern. This check does not read
		/// mTemporaryLicensed, so the limit of 4 patterns applies here even during open or save.
		/// </summary>
		public void MakeUniqueReference(Reference reference)
		{
			if (mApplication.Core.SoundEngine.Sequencer.Patterns.Count >= PATTERN_COUNT_IN_TRIAL && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return;
			}

			var command = new UniqueReferenceCommand(mApplication, reference);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// Same trial check as MakeUniqueReference, then runs a NewReferenceCommand.
		/// </summary>
		public void MakeNewReference(Reference reference)
		{
			if (mApplication.Core.SoundEngine.Sequencer.Patterns.Count >= PATTERN_COUNT_IN_TRIAL && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return;
			}

			var command = new NewReferenceCommand(mApplication, reference);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// The callback is passed as the window argument and is also registered to be called once
		/// when the browser finishes.
		/// </summary>
		public void ShowFileBrowser(DialogOpenSaveFileDialoigCallback callback, BrowseType browseType)
		{
			var fileBrowser = mApplication.Core.Windows.ShowWindow<IFileBrowser>(callback);
			fileBrowser.Controller.BrowserType = browseType;
			fileBrowser.Controller.SetProcessCallbackOnce(callback);
		}

		/// <summary>
		/// The parameter and its change callback are bundled into one state object, which is the
		/// window's argument.
		/// </summary>
		public void ShowEditParameterAnimation(ParameterProperties parameter, Action callsIfChanged)
		{
			ShowEditParameterAnimationState state = new ShowEditParameterAnimationState();

			state.parameter = parameter;
			state.callsIfChanged = callsIfChanged;

			mApplication.Core.Windows.ShowWindow<IWindowEditAnimatedParameter>(state);
		}

		/// <summary>
		/// The window's effect list is cleared and rebuilt in the channel's current effect order,
		/// so a window reused for another channel shows no leftover effects.
		/// </summary>
		public void ShowEditMixerChannelWindow(MixerChannel mixerChannel)
		{
			var window = mApplication.Core.Windows.ShowWindow<IWindowMixerChannelEditWindow>(mixerChannel);
			window.MixerChannel = mixerChannel;
			window.OnClearEffects();
			foreach (BaseDspPluginInstance effect in mixerChannel.Effects)
			{
				window.OnEffectAdded(effect);
			}
		}

		#region Copy/Cut/Paste methods

		/// <summary>
		/// Clones notes from a single sequence as one undo step. The sequence check runs as the
		/// loop goes, so a mixed input throws before the command is added, and nothing runs.
		/// </summary>
		public IEnumerable<Note> CloneNotes(IEnumerable<Note> notes)
		{
			List<Note> clones = new List<Note>();
			Sequence sequence = null;
			EmptyCommand commadn = new EmptyCommand("Cloned notes.");
			foreach (Note note in notes)
			{
				if (sequence != null && sequence != note.BelongsToSequence)
				{
					throw new Exception("All notes must belongs to same sequence.");
				}
				sequence = note.BelongsToSequence;
				clones.Add(CloneNote(note, commadn));
			}
			// An empty input still adds an empty command to the undo stack.
			mApplication.Core.UndoRedo.AddAndRunCommand(commadn);
			return clones;
		}

		/// <summary>
		/// A clone takes the start, length, key and velocity of the original and is added to the
		/// same sequence through AddNote.
		/// </summary>
		private Note CloneNote(Note note, EmptyCommand command)
		{
			if (note == null)
				throw new ArgumentNullException("note");

			double start = note.Start;
			double length = note.Length;
			byte noteKey = note.NoteKey;
			byte velocity = note.Velocity;
			return AddNote(note.BelongsToSequence, start, length, noteKey, velocity, command);
		}

		public void DuplicateNotes(IEnumerable<Note> notes)
		{
			DuplicateNoteCommand command = new DuplicateNoteCommand(mApplication, notes);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// Clones references as one undo step. The list keeps the order of the input.
		/// </summary>
		public IEnumerable<Reference> CloneReferences(IEnumerable<Reference> references)
		{
			List<Reference> newClones = new List<Reference>();
			EmptyCommand command = new EmptyCommand("Cloned references.");
			foreach (Reference reference in references)
			{
				newClones.Add(CloneReference(reference, command));
			}
			mApplication.Core.UndoRedo.AddAndRunCommand(command);

			return newClones;
		}

		public void SnapToNearest(IEnumerable<Note> notes)
		{
			SnapNotesToNearestCommand command = new SnapNotesToNearestCommand(mApplication, notes);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		public void DuplicateReferences(IEnumerable<Reference> references)
		{
			DuplicateReferenceCommand command = new DuplicateReferenceCommand(mApplication, references);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// Starts the licence purchase flow.
		/// </summary>
		public void BuyNow()
		{
			LicenseManager.License.Buy();
		}

		/// <summary>
		/// Asks the account object for the user's page, then switches the host window to its
		/// browser page.
		/// </summary>
		public void ShowCurrentUserWebpage()
		{
			mApplication.Core.PrireNexAccount.ShowCurrentUserWebpage();
			mApplication.HostWindow.ShowPage<IWebbrowserInterface>();
		}

		#region References

		/// <summary>
		/// Cuts selected references.
		/// </summary>
		public void CutSelectedReferences()
		{
			// Takes the span and end point as a copy does, for the paste.
			CopySelectedReferences();
			// The list just filled by the copy is rebuilt from the same selection, taking each
			// snapshot before that reference's removal is merged.
			EmptyCommand command = new EmptyCommand("Cut references");

			mCopiedReferences.Clear();
			foreach (Reference reference in mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SelectedObjects)
			{
				mCopiedReferences.Add(new ReferenceSnapshot(reference));
				RemoveReference(reference, command);
			}

			// Cut disables the in-place branch. A paste after a cut therefore always goes through
			// the camera-centred branch.
			mPastReferencesInfo.Enabled = false;
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// Snapshots the selected references and records their combined span for the paste.
		/// </summary>
		public void CopySelectedReferences()
		{
			mCopiedReferences.Clear();
			foreach (Reference reference in mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SelectedObjects)
			{
				mCopiedReferences.Add(new ReferenceSnapshot(reference));
			}

			// With references at 100 (display length 50, row 3) and 200 (display length 100, row
			// 1), minX is 100 and maxX is 300. MoveForwardX becomes 200 and the point becomes
			// (300, 1). With an empty selection the span is Double.MinValue minus Double.MaxValue,
			// which is negative infinity.
			double minX = Double.MaxValue;
			double maxX = Double.MinValue;
			short trackStationMinY = Int16.MaxValue;
			foreach (ReferenceSnapshot snapshort in mCopiedReferences)
			{
				minX = Math.Min(snapshort.TickStart, minX);
				// The span ends at the end of the display length, not the playing length.
				maxX = Math.Max(snapshort.TickStart + snapshort.TickDisplayLength, maxX);
				trackStationMinY = Math.Min(snapshort.TrackStationIndex, trackStationMinY);
			}
			mPastReferencesInfo.MoveForwardX = mPastReferencesInfo.OriginalMoveForwardX = maxX - minX;
			mPastReferencesInfo.CopiedReferenceNewPoint.X = maxX;
			mPastReferencesInfo.CopiedReferenceNewPoint.Y = trackStationMinY;
			// Enabled lets the next paste use the in-place branch. Only a copy sets it.
			mPastReferencesInfo.Enabled = true;
		}

		/// <summary>
		/// Creates a reference from every snapshot as one undo step and selects the new references.
		/// When the copied end point is on screen, each new reference is offset by MoveForwardX.
		/// Otherwise the copies are placed around the camera centre.
		/// </summary>
		internal void PasteSelectedReferences()
		{
			EmptyCommand command = new EmptyCommand("Paste references");
			List<Reference> selectedREferences = new List<Reference>();
			if (mCopiedReferences.Count > 0)
			{
				foreach (ReferenceSnapshot referenceOldInfos in mCopiedReferences)
				{
					Reference newReference = CreateReference(referenceOldInfos.ReferencedToPattern, referenceOldInfos.TickStart, referenceOldInfos.TickLength, referenceOldInfos.TrackStationIndex, command);

					// The camera bound is read again for every snapshot, but nothing in the loop
					// moves the camera.
					Vector4 boundary = mApplication.Core.TrackAreaManager.GetCameraBound();
					if (mPastReferencesInfo.Enabled
						&& boundary.IsInside(mPastReferencesInfo.CopiedReferenceNewPoint))
					{
						// With MoveForwardX at 200, the first paste moves 100 to 300 and 200 to
						// 400. After MoveForwardX grows to 400, the next paste puts them at 500
						// and 600, so repeated pastes line up end to end.
						newReference.Start = referenceOldInfos.TickStart + mPastReferencesInfo.MoveForwardX;
						newReference.AutoJustifyLength = referenceOldInfos.AutoJustifyLength;
						newReference.Length = referenceOldInfos.TickLength;
						newReference.DisplayLength = referenceOldInfos.TickDisplayLength;
						newReference.TrackStationIndex = referenceOldInfos.TrackStationIndex;
					}
					else
					{
						// Here offsetX plus OriginalMoveForwardX equals start minus minX. With the
						// camera centre at 1000, the item copied at 100 goes to 1000 and the one
						// at 200 goes to 1100, before snapping. Math.Truncate drops fractional
						// ticks toward zero, so -37.5 becomes -37.
						double offsetX = Math.Truncate(referenceOldInfos.TickStart - mPastReferencesInfo.CopiedReferenceNewPoint.X);
						// The row is kept relative to the lowest copied row, with that lowest row
						// placed on the camera's centre row.
						short offsetY = (short)(referenceOldInfos.TrackStationIndex - mPastReferencesInfo.CopiedReferenceNewPoint.Y);
						newReference.Start = mApplication.Core.TrackAreaManager.Snap(boundary.CenterX + offsetX + mPastReferencesInfo.OriginalMoveForwardX);
						newReference.AutoJustifyLength = referenceOldInfos.AutoJustifyLength;
						newReference.Length = referenceOldInfos.TickLength;
						newReference.DisplayLength = referenceOldInfos.TickDisplayLength;
						newReference.TrackStationIndex = (short)(boundary.CenterY + offsetY);
					}

					selectedREferences.Add(newReference);
				}

				// Grows only when something was pasted, by the span of one copy.
				mPastReferencesInfo.MoveForwardX += mPastReferencesInfo.OriginalMoveForwardX;
			}

			// The command is added even when nothing was copied, which puts an empty step on the
			// undo stack.
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
			mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SetSelect(selectedREferences);
		}
		#endregion
		#region Notes

		/// <summary>
		/// Cuts selected notes.
		/// </summary>
		public void CutSelectedNotes()
		{
			// Takes the span and end point as a copy does, for the paste.
			CopySelectedNotes();
			EmptyCommand command = new EmptyCommand("Cut notes");

			mCopiedNotes.Clear();
			foreach (Note note in mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SelectedObjects)
			{
				mCopiedNotes.Add(new NoteSnapshot(note));
				RemoveNote(note, note.BelongsToSequence, command);
			}

			// A paste after a cut always uses the camera-centred branch, as it does for
			// references.
			mPastNotesInfo.Enabled = false;
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		/// <summary>
		/// Snapshots the selected notes. It records the span end as X and the lowest note key as Y
		/// for the paste.
		/// </summary>
		public void CopySelectedNotes()
		{
			mCopiedNotes.Clear();
			foreach (Note note in mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SelectedObjects)
			{
				mCopiedNotes.Add(new NoteSnapshot(note));
			}

			double minX = Double.MaxValue;
			double maxX = Double.MinValue;
			short trackMinY = Int16.MaxValue;
			foreach (NoteSnapshot snapshort in mCopiedNotes)
			{
				minX = Math.Min(snapshort.Start, minX);
				// With notes at 0 (length 96) and 192 (length 96), minX is 0 and maxX is 288, so
				// the span is 288.
				maxX = Math.Max(snapshort.Start + snapshort.Length, maxX);
				trackMinY = Math.Min((short)snapshort.NoteKey, trackMinY);
			}
			mPastNotesInfo.MoveForwardX = mPastNotesInfo.OriginalMoveForwardX = maxX - minX;
			mPastNotesInfo.CopiedReferenceNewPoint.X = maxX;
			mPastNotesInfo.CopiedReferenceNewPoint.Y = trackMinY;
			mPastNotesInfo.Enabled = true;
		}

		/// <summary>
		/// Works like PasteSelectedReferences, but adds notes to the instrument area's current
		/// sequence. Pan is copied from the snapshot here.
		/// </summary>
		internal void PasteSelectedNotes()
		{
			BaseCommand command = new EmptyCommand("Paste notes");
			List<Note> selectedNotes = new List<Note>();

			if (mCopiedNotes.Count > 0)
			{
				// The sequence is taken from the instrument area's current track and created if it
				// is missing, so notes copied from one track can be pasted into another.
				Sequence sequence = mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.GetOrCreateSequenceFromTrack();
				foreach (NoteSnapshot noteOldInfos in mCopiedNotes)
				{
					var newNote = AddNote(sequence, noteOldInfos.Start, noteOldInfos.Length, noteOldInfos.NoteKey, noteOldInfos.Velocity, command);

					Vector4 boundary = mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.GetCameraBound(false);
					if (mPastNotesInfo.Enabled
						&& boundary.IsInside(mPastNotesInfo.CopiedReferenceNewPoint))
					{
						newNote.Start = noteOldInfos.Start + mPastNotesInfo.MoveForwardX;
						newNote.Length = noteOldInfos.Length;
						newNote.NoteKey = noteOldInfos.NoteKey;
						newNote.Velocity = noteOldInfos.Velocity;
						newNote.Pan = noteOldInfos.Pan;
					}
					else
					{
						double offsetX = Math.Truncate(noteOldInfos.Start - mPastNotesInfo.CopiedReferenceNewPoint.X);
						short offsetY = (short)(noteOldInfos.NoteKey - mPastNotesInfo.CopiedReferenceNewPoint.Y);
						// The start is snapped with the track area's Snap method.
						newNote.Start = mApplication.Core.TrackAreaManager.Snap(boundary.CenterX + offsetX + mPastNotesInfo.OriginalMoveForwardX);
						newNote.Length = noteOldInfos.Length;
						// The key is placed relative to the lowest copied key around the centre
						// row. GetInRangeY limits it before the cast to byte.
						newNote.NoteKey = (byte)mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.GetInRangeY(boundary.CenterY + offsetY);
						newNote.Velocity = noteOldInfos.Velocity;
						newNote.Pan = noteOldInfos.Pan;
					}

					selectedNotes.Add(newNote);
				}

				mPastNotesInfo.MoveForwardX += mPastNotesInfo.OriginalMoveForwardX;
			}

			mApplication.Core.UndoRedo.AddAndRunCommand(command);
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SetSelect(selectedNotes);
		}


		/// <summary>
		/// Removes selected notes.
		/// </summary>
		public void RemoveSelectedNotes()
		{
			// Passes the live selection collection itself. RemoveNotes only merges commands while
			// iterating, and the removals run after the loop ends.
			ReadOnlyCollection<Note> notes = mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SelectedObjects;
			RemoveNotes(notes);
		}

		/// <summary>
		/// Removes selected references.
		/// </summary>
		public void RemoveSelectedReferences()
		{
			ReadOnlyCollection<Reference> references = mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SelectedObjects;
			RemoveReferences(references);
		}

		/// <summary>
		/// Removes notes of a single sequence as one undo step. A note from a second sequence
		/// throws before the command is added, so no note is removed.
		/// </summary>
		public void RemoveNotes(ReadOnlyCollection<Note> notes)
		{
			if (notes == null)
				throw new ArgumentNullException("notes");

			Sequence fromSequence = null;
			// Pending transforms in the instrument editor are committed first, so the remove
			// commands capture the notes' final positions.
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.CommingTransformingSequenceObjects();

			EmptyCommand command = new EmptyCommand("Removed notes.");
			foreach (Note note in notes)
			{
				if (fromSequence != null && fromSequence != note.BelongsToSequence)
				{
					throw new Exception("All notes must belongs to same sequence.");
				}
				fromSequence = note.BelongsToSequence;

				RemoveNoteCommand removeCommand = new RemoveNoteCommand(mApplication, fromSequence, note);
				command.Merge(removeCommand);
			}
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}
		#endregion
		#endregion

		/// <summary>
		/// Opens the synthesizer's own window when it has one. The track becomes the selected track
		/// either way.
		/// </summary>
		public void ShowAndSelectTrack(Track track)
		{
			if (track.DspSynthesizer.HasGui)
			{
				track.DspSynthesizer.ShowWindow(mApplication);
			}
			else if (track.DspSynthesizer.HasGui && track.DspSynthesizer.UIAdapter is UndoRedoDspPluginInstance)
			{
				ShowFindParameterWindow(track.DspSynthesizer);
			}

			//Select the track anyway.
			this.SelectedTrack = track;
		}

		/// <summary>
		/// Fires event that user select a content file to preview.
		/// </summary>
		/// <param name="fileItem"></param>
		public void PreviewFileItem(FileItem fileItem)
		{
			// Folders are ignored. Only file items start a preview.
			if (fileItem.IsFile)
			{
				mApplication.Core.PreviewFileItem(fileItem.Path);
			}
		}

		public void PreviewFileItem(SolutionFile fileItem)
		{
			// Solution files of type None are not previewed.
			if (fileItem.FileType != SolutionFileType.None)
			{
				mApplication.Core.PreviewFileItem(fileItem);
			}
		}

		public void PreviewFileItem(string filePath)
		{
			// Wraps the path in a FileItem tied to the core library and previews it through the
			// core's controller.
			FileItem item = new FileItem(filePath, null, mApplication.Core.Library);
			mApplication.Core.ZSController.PreviewFileItem(item);
		}

		private void RaiseOnSelectedSongChanged(Song value)
		{
			// A null song is ignored. A real one is passed to the archive view on the context
			// thread.
			if (value != null)
			{
				InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnSelectSong(value));
			}
		}

		public void ShowDspWindow(BaseDspPluginInstance dsp)
		{
			if (dsp == null)
				throw new ArgumentNullException("dsp");

			dsp.ShowWindow(mApplication);
		}

		public void ShowSnapshotWindow()
		{
			mApplication.Core.Windows.ShowWindow<IWindowSnapshot>();
		}

		/// <summary>
		/// Shows a message for five seconds on the context thread. If a message is already
		/// animating, that animation is restarted with the new text instead of running a second
		/// one.
		/// </summary>
		public void Notify(string message)
		{
			InvokeNowOrLater(() =>
			{
				if (mCurrentUserInfoMessage == null)
				{
					mCurrentUserInfoMessage = AnimationUtils<string>.Run(new TimeSpan(0, 0, 5), UserInfoTicks, message);
				}
				else
				{
					AnimationUtils<string>.ReuseRun(mCurrentUserInfoMessage, new TimeSpan(0, 0, 5), UserInfoTicks, message);
				}
			});
		}

		/// <summary>
		/// The opacity stays at 1 until 80% of the animation has passed, then fades in a straight
		/// line: a value of 0.9 gives 0.5 and 1.0 gives 0. At the end the opacity is forced to 0
		/// and the field is cleared, so the next Notify starts a new animation.
		/// </summary>
		private void UserInfoTicks(double value, bool finish, string message)
		{
			double actualValue = Math.Min((1.0 - value) * 5.0, 1);
			if (finish)
			{
				mCurrentUserInfoMessage = null;
				actualValue = 0;
			}
			mApplication.Core.ZSController.HostApplication.ToolbarInterface.OnUserInfo(message, actualValue);
		}

		public ReadOnlyCollection<BaseImportFormat> ImportFormats
		{
			get { return mApplication.Core.ImportFormats; }
		}

		public ReadOnlyCollection<BaseExportFormat> ExportFormats
		{
			get { return mApplication.Core.ExportFormats; }
		}

		public Pattern PatternHovered
		{
			get
			{
				return mPatternHovered;
			}
			// Clears all channel and track highlights, then lights the mixer channel and track
			// used by each sequence of the hovered pattern. Setting null only clears the
			// highlights.
			set
			{
				mPatternHovered = value;
				mApplication.Core.MixerboardRoom.OnClearAllMixerChannelHighlights();
				mApplication.Core.ZSController.HostApplication.TracksInterface.OnClearAllHighlighted();
				if (mPatternHovered != null)
				{
					foreach (Sequence sequence in mPatternHovered.Sequences)
					{
						mApplication.Core.MixerboardRoom.OnMixerChannelHighlight(sequence.ReferencedToTrack.DspSynthesizer.MixerChannel, true);
						mApplication.Core.ZSController.HostApplication.TracksInterface.OnTrackHighlighted(sequence.ReferencedToTrack, true);
					}
				}
			}
		}

		public Track TrackHovered
		{
			get
			{
				return mTrackHovered;
			}
			// Clears the channel and pattern highlights, then lights the track's mixer channel and
			// every pattern that has a sequence on this track. A pattern with several such
			// sequences is highlighted once for each.
			set
			{
				mTrackHovered = value;
				mApplication.Core.MixerboardRoom.OnClearAllMixerChannelHighlights();
				mApplication.Core.ZSController.HostApplication.PatternsInterface.OnClearAllPatternHighlights();
				if (mTrackHovered != null)
				{
					if (value.DspSynthesizer != null)
					{
						if (value.DspSynthesizer.MixerChannel != null)
						{
							mApplication.Core.MixerboardRoom.OnMixerChannelHighlight(value.DspSynthesizer.MixerChannel, true);
						}

						foreach (Pattern pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
						{
							foreach (Sequence sequence in pattern.Sequences)
							{
								if (value == sequence.ReferencedToTrack)
								{
									mApplication.Core.ZSController.HostApplication.PatternsInterface.OnPatternHighlighted(pattern, true);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// When true, removing the last pattern creates a default pattern. BeginOpenOrSave sets it
		/// to false while a project is being built.
		/// </summary>
		public bool AutomaticCreateDefaultStuff { get; set; }
		/// <summary>
		/// When true, removing tracks, patterns, channels and effects asks the user first. Reset,
		/// open, save and some batch removals turn it off and set it back afterwards.
		/// </summary>
		internal bool AskSafety { get; set; }

		/// <summary>
		/// Tracks that have been announced to the UI. RaiseOnCreatedTrack adds to it and
		/// RaiseOnRemovedTrack removes from it.
		/// </summary>
		private HashSet<Track> tracksLoadedInUI = new HashSet<Track>();
		internal HashSet<Track> TracksLoadedInUI
		{
			get
			{
				return tracksLoadedInUI;
			}
		}

		/// <summary>
		/// Patterns that have been announced to the UI, kept the same way as the tracks.
		/// </summary>
		private HashSet<Pattern> patternLoadedInUI = new HashSet<Pattern>();
		internal HashSet<Pattern> PatternLoadedInUI
		{
			get
			{
				return patternLoadedInUI;
			}
		}

		public event Action<Pattern> OnPatternAdded;
		public event Action<Pattern> OnPatternRemoved;

		#region Read only part

		/// <summary>
		/// Wraps the UI-side interfaces that every change is reported to. It is set once in the
		/// constructor.
		/// </summary>
		public HostApplicationInterface HostApplication { get; private set; }

		#endregion

		/// <summary>
		/// The application is checked for null. The core is not checked, but it is used at once to
		/// hook its GUI update, so a null core throws NullReferenceException.
		/// </summary>
		public InterfaceController(IValraVoApplication application, RaltaToCore core)
		{
			if (application == null)
				throw new ArgumentNullException("application");

			mQueueGuiDelegates = new Queue<Action>();
			mQueueGuiDelegatesOnlyLater = new Queue<Action>();
			mNoteTriggerManager = new NoteTriggerManager(application);

			mApplication = application;
			// The queues and the note-trigger manager are created before this subscription, so the
			// first GUI update finds them ready.
			core.OnGUIUpdate += Core_OnGUIUpdate;
			mRecordedReferences = new List<Reference>(8);
			mRecordingContentFiles = new List<ContentFile>(8);
			HostApplication = new HostApplicationInterface(application);

			mUniqueTrackNames = new UniqueNameCorrector();
			mUniquePatternNames = new UniqueNameCorrector();
			mUniqueMixerChannelNames = new UniqueNameCorrector();

			// Default-object creation and confirmations start on. BeginOpenOrSave and ResetClear
			// turn them off for a time.
			AutomaticCreateDefaultStuff = true;
			AskSafety = true;
		}

		/// <summary>
		/// Runs on each GUI update and holds the lock while draining, so actions queued from other
		/// threads wait. An action run here that calls InvokeLater adds to a queue still being
		/// drained, so it runs in this same pass.
		/// </summary>
		private void Core_OnGUIUpdate()
		{
			lock (this)
			{
				// While paused, the normal queue is left untouched and is run in full on the first
				// update after the pause ends.
				if (!this.PauseInvokeNowOrLater)
				{
					while (mQueueGuiDelegates.Count > 0)
					{
						mQueueGuiDelegates.Dequeue()();
					}
				}
				//mQueueGuiDelegatesOnlyLater always invoke no matter what.
				while (mQueueGuiDelegatesOnlyLater.Count > 0)
				{
					mQueueGuiDelegatesOnlyLater.Dequeue()();
				}
			}

			// Note signals are updated outside the lock, so callbacks that queue UI work cannot be
			// blocked by the queue lock.
			mNoteTriggerManager.Update();
		}

		internal void AddStartupAlbum(string albumName, IValraVoApplication application)
		{
			// In the form the opened album's path takes, so that SaveAlbum recognises it.
			StartupAlbumPath = StringUtils.FixPath(mApplication.GetNativePath("TemporaryAlbum/StartupAlbum.zssln"));

			// Opens the startup album through the usual album-open path.
			OpenAlbum(this.StartupAlbumPath);
		}

		public void ShowStoreBrowser()
		{
			mApplication.Core.PrireNexAccount.StoreBrowser.ShowDialog();
		}

		public void SearchOnStore(string freeText)
		{
			mApplication.Core.PrireNexAccount.StoreBrowser.Search(freeText);
		}

		public void DownloadStoreProduct(StoreProduct product)
		{
			mApplication.Core.PrireNexAccount.StoreBrowser.DownloadStoreProduct(product);
		}

		#region Special format settings

		/// <summary>
		/// Registers a format with the core. The native and public versions differ only in which
		/// core method they call.
		/// </summary>
		internal void AddNativeExportFormat(BaseExportFormat format)
		{
			mApplication.Core.AddNativeExportFormat(format);
		}

		internal void AddNativeImportFormat(BaseImportFormat format)
		{
			mApplication.Core.AddNativeImportFormat(format);
		}

		public void AddImportFormat(BaseImportFormat format)
		{
			mApplication.Core.AddImportFormat(format);
		}

		public void AddExportFormat(BaseExportFormat format)
		{
			mApplication.Core.AddExportFormat(format);
		}
		#endregion

		/// <summary>
		/// Opens an album solution from the specified file path.
		/// </summary>
		/// <param name="filePath"></param>
		public void OpenAlbum(string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			// The album flag makes the loader close all albums before opening, instead of clearing
			// only the current song.
			OpenAlbumOrSongInternal(filePath, true);
		}

		/// <summary>
		/// Changes UI to loading state.
		/// </summary>
		/// <param name="state">Changed state.</param>
		/// <param name="message">Animation message while in loading.</param>
		public void SetLoadingState(LoadingState state, string message)
		{
			// Forwards to the core, which holds the loading state that other parts read, such as
			// RemoveContentFile.
			mApplication.Core.SetLoadingState(state, message);
		}

		/// <summary>
		/// When true, opening a project leaves the audio manager's running state alone, neither
		/// stopping it before nor starting it after.
		/// </summary>
		internal bool AudioManagerLockStartStop { get; set; }

		/// <summary>
		/// Opens an album or a song from the specified file path.
		/// </summary>
		/// <param name="filePath"></param>
		private void OpenAlbumOrSongInternal(string filePath, bool isAlbum)
		{
			// The checks and all the loading run later on a pool thread. This method returns as
			// soon as the loading state is set and the overview patterns are stopped.
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			// The path is normalised first, so the existence check, the format lookup and the
			// stored album path all use the same form.
			filePath = StringUtils.FixPath(filePath);

			if (isAlbum)
			{
				this.SetLoadingState(LoadingState.None, "Start loading album.");
			}
			else
			{
				this.SetLoadingState(LoadingState.None, "Start loading song.");
			}
			// Overview playback stops on the calling thread, before any work is posted.
			mApplication.Core.PattarnOverviewManager.StopAllPatterns();
			mApplication.Core.Pool.AddPost(delegate()
			{
				// A missing file only shows a warning. BeginOpenOrSave has not run yet, so no
				// flags need restoring; the loading state set above is ended.
				if (!mApplication.Core.FileSystem.PathExist(filePath))
				{
					InvokeNowOrLater(() => DialogManager.Show("File do not exist '" + filePath + "'", "File not exist", DialogIcon.Warning));
					this.SetLoadingState(LoadingState.Loaded, "File do not exist.");
					return;
				}
				// A file no format reads is refused in the same way, the open album kept.
				bool isAlbumFile;
				if (mApplication.Core.GetImportFormat(filePath, out isAlbumFile) == null)
				{
					InvokeNowOrLater(() => DialogManager.Show("File not supported '" + filePath + "'", "File not supported", DialogIcon.Warning));
					this.SetLoadingState(LoadingState.Loaded, "File not supported.");
					return;
				}

				// From here on the trial limits, undo, confirmations and default creation are off,
				// until EndOpenOrSave.
				BeginOpenOrSave();

				_special savedFromExternalData = null;

				// The pool thread blocks until the queued step clears the flag. If it is already
				// on the context thread, the step runs inline and the loop does not wait. While
				// PauseInvokeNowOrLater is true the queued step cannot run, so the wait lasts
				// until the pause ends.
				waiting = true;
				bool audioManagerLockStartStop = false;
				InvokeNowOrLater(() =>
				{
					Stop();
					audioManagerLockStartStop = AudioManagerLockStartStop;
					if (!audioManagerLockStartStop && mApplication.Core.SoundEngine.AudioManager.Started)
					{
						mApplication.Core.SoundEngine.AudioManager.Stop();
					}

					// Its OnDone fires only when the save-to-local dialog succeeded (RaiseDone1)
					// and loading has finished (RaiseDone2). It then posts SaveToLocalFileSystem.
					// On the default device no dialog is shown, RaiseDone1 never runs, and OnDone
					// never fires.
					savedFromExternalData = new _special();
					savedFromExternalData.OnDone += () =>
					{
						mApplication.Core.Pool.AddPost(() => SaveToLocalFileSystem());
					};

					string filename = StringUtils.GetFilenameOrFolderNameFromFullPath(filePath);
					SaveAlbumToLocalIfOpeningFromExternal(savedFromExternalData, filename);

					waiting = false;
				});
				while (waiting)
				{
					ThreadManager.Sleep(10);
				}

				waiting = false;

				//Close old album.
				if (isAlbum)
				{
					mApplication.Core.ZSController.CloseAllAlbumsAndResetClear();
				}
				else
				{
					ResetClear();
				}

				// From here until the flag is cleared, actions queued by other threads are held,
				// so the UI is not updated from a half-built project.
				mApplication.Core.ZSController.PauseInvokeNowOrLater = true;

				//Create and select newly created album.
				if (isAlbum)
				{
					AlbumSolutionFile album = mApplication.Core.OpenAlbum(filePath);
					album.Loaded(mApplication.Core.FileSystem.CurrentDevice);

					// The pattern selected at this point is selected again after the solution has
					// been added to the archive view.
					Pattern patternSelected = this.SelectedPattern;
					InvokeNowOrLater(() =>
					{
						HostApplication.SolutionsArchiveInterface.OnAddSolution(album);
						this.SelectedPattern = patternSelected;
					});

					foreach (SolutionFile path in album.Paths)
					{
						InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnAddItem(path.RootAlbum, path));
					}
				}
				else
				{
					// The album's song of the chosen file is loaded and becomes the current song.
					Song song = (Song)mApplication.Core.CurrentAlbum.GetFile(filePath, false);
					bool isAlbumFormat;
					BaseImportFormat importFormat = mApplication.Core.GetImportFormat(filePath, out isAlbumFormat);
					mApplication.Core.OpenSong(importFormat, song);
					mApplication.Core.CurrentSong = song;

					InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnSelectSong(song));
				}

				// Every loaded channel, track and pattern is registered with the name registries,
				// event handlers and UI, and then the time info is pushed to the toolbar.
				this.RebuildUI();

				this.SelectMixerChannel(mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel);

				// OnLoaded runs only after all tracks and channels exist, so a plugin can rely on
				// the whole project being present. CreateTrack skips this call while loading.
				foreach (Track track in mApplication.Core.SoundEngine.Sequencer.Tracks)
				{
					track.DspSynthesizer.OnLoaded();
				}

				foreach (MixerChannel channel in mApplication.Core.SoundEngine.Mixerboard.AllMixerChannels)
				{
					foreach (BaseDspPluginInstance effect in channel.Effects)
					{
						effect.OnLoaded();
					}
				}

				// Flags and limits are restored before the audio restarts and before the loaded
				// state is announced.
				this.EndOpenOrSave();

				// The audio manager is started unless it is locked, even when it was not running
				// before the open.
				InvokeNowOrLater(() =>
				{
					if (!audioManagerLockStartStop)
					{
						mApplication.Core.SoundEngine.AudioManager.Start();
					}
				});

				mApplication.Core.ZSController.PauseInvokeNowOrLater = false;

				if (isAlbum)
				{
					this.SetLoadingState(LoadingState.Loaded, "Finish loading album.");
				}
				else
				{
					this.SetLoadingState(LoadingState.Loaded, "Finish loading song.");
				}

				// Raised on the context thread for album and song opens alike.
				InvokeNowOrLater(() =>
				{
					var songloaded = OnSongLoaded;
					if (songloaded != null)
						songloaded();
				});

				// Always set by the queued step above. This marks the second of the two conditions
				// that _special waits for.
				if (savedFromExternalData != null)
				{
					InvokeNowOrLater(() => savedFromExternalData.RaiseDone2());
				}
			});
		}

		/// <summary>
		/// Rebuilds entire UI based on the current project and opened solutions.
		/// </summary>
		internal void RebuildUI()
		{
			// Channels come first, so tracks find their mixer channels registered, and patterns
			// come last. Each private Create method also claims the object's name, so this must
			// run once per loaded project.
			foreach (MixerChannel mixerChannel in mApplication.Core.SoundEngine.Mixerboard.MixerChannels)
			{
				this.CreateMixerChannel(mixerChannel);
			}

			foreach (Track track in mApplication.Core.SoundEngine.Sequencer.Tracks)
			{
				this.CreateTrack(track);
			}

			foreach (Pattern pattern in mApplication.Core.SoundEngine.Sequencer.AllPatterns)
			{
				this.CreatePattern(pattern);
			}

			this.InvalidateTimeInfo();
		}

		#region File system methods

		/// <summary>
		/// Save album or song solution to local file when identified as only reading media.
		/// </summary>
		private void SaveToLocalFileSystem()
		{
			// Only when the current device is not the default file-manager plugin: the device is
			// switched back and the album is saved, without prompts, to the path chosen in the
			// save-to-local dialog.
			if (mApplication.Core.FileSystem.CurrentDevice.GetType() != typeof(SharpDependFileManagerPlugin))
			{
				mApplication.Core.FileSystem.SetDefaultPluginDevice();
				string filePath = mBeginResetToLocalFileSystem_albumPath;

				this.SaveAlbum(mApplication.Core.CurrentAlbum, filePath, true);
			}
		}

		/// <summary>
		/// Duplicates a content file located in same solution.
		/// </summary>
		/// <param name="content"></param>
		/// <returns></returns>
		internal ContentFile DuplicateContentFile(ContentFile content)
		{
			// The new content file is named after the original and made unique by the core. Both
			// streams are disposed once the bytes are copied.
			string originalFilename = StringUtils.GetFilenameOrFolderNameFromFullPath(content.FromAlbumFilePath);

			Stream stream;
			ContentFile newContentFile = mApplication.Core.CreateUniqueContentFile(originalFilename, out stream);
			using (stream)
			using (Stream streamCopyFrom = content.GetStream())
			{
				streamCopyFrom.CopyTo(stream);
			}

			return newContentFile;
		}

		private void SaveAlbumToLocalIfOpeningFromExternal(_special value, string newFilename)
		{
			// Shown only for non-default devices. The dialog suggests the Albums folder with the
			// opened file's name.
			if (mApplication.Core.FileSystem.CurrentDevice.GetType() != typeof(SharpDependFileManagerPlugin))
			{
				string platformDoc = mApplication.GetNativeDocumentPath(@"Albums/") + newFilename;

				DialogManager.SaveFile("Save album to local", "Album solution|*.zssln", platformDoc, SaveAlbumToLocalIfOpeningFromExternalDone, value);
			}
		}

		private void SaveAlbumToLocalIfOpeningFromExternalDone(bool success, string file, object parameter)
		{
			_special specialData = (_special)parameter;
			// The path is stored only on success. RaiseDone1 is called either way, and _special
			// fires OnDone only when Succeded is true.
			if (success)
			{
				specialData.Succeded = true;
				mBeginResetToLocalFileSystem_albumPath = file;
			}
			else
			{
				specialData.Succeded = false;
			}
			specialData.RaiseDone1();
		}

		/// <summary>
		/// Begins reset file system location to local if previous location was readonly.
		/// </summary>
		private void BeginResetToLocalFileSystem()
		{
			// Runs before every save, so EndResetToLocalFileSystemIfNessesary knows which path to
			// save again on the default device.
			mBeginResetToLocalFileSystem_albumPath = mApplication.Core.CurrentAlbum.FromAlbumFilePath;
		}

		/// <summary>
		/// Ends reset file system location to local if previous location was readonly.
		/// </summary>
		private void EndResetToLocalFileSystemIfNessesary()
		{
			// After a save on another device, the device is switched back and the album is saved
			// again at the same path. That second save runs this method again, and this time it
			// only clears the path.
			if (mBeginResetToLocalFileSystem_albumPath != null)
			{
				if (mApplication.Core.FileSystem.CurrentDevice.GetType() != typeof(SharpDependFileManagerPlugin))
				{
					mApplication.Core.FileSystem.SetDefaultPluginDevice();

					this.SaveAlbum(mApplication.Core.CurrentAlbum, mBeginResetToLocalFileSystem_albumPath, true);
				}

				mBeginResetToLocalFileSystem_albumPath = null;
			}
		}

		private void BeginOpenOrSave()
		{
			// These calls do not nest: the first EndOpenOrSave turns all four back on, even inside
			// an outer Begin.
			this.AutomaticCreateDefaultStuff = false;
			this.AskSafety = false;
			mApplication.Core.UndoRedo.Enable = false;
			mTemporaryLicensed = true;
		}

		private void EndOpenOrSave()
		{
			this.AutomaticCreateDefaultStuff = true;
			this.AskSafety = true;
			mApplication.Core.UndoRedo.Enable = true;
			mTemporaryLicensed = false;
		}

		/// <summary>
		/// Show a import dialog where user can choose a album or song solution to import.
		/// </summary>
		/// <param name="fileSystem">File system to use to show import dialog.</param>
		public void ShowImportDialog(FileSystemPluginBase fileSystem)
		{
			// The chosen file is opened as an album by OpenAlbumDialogDone.
			this.ShowImportDialog(fileSystem, null);
		}

		public void ShowImportDialog(FileSystemPluginBase fileSystem, Action windowClosed)
		{
			// The file system is made the current device before its dialog opens, so the open that
			// follows reads from it.
			mApplication.Core.FileSystem.SetPluginDevice(fileSystem);

			string importFormatFileSupports = mApplication.Core.GetImportFormatFileSupports();
			fileSystem.ShowOpenFileDialog("Import album/song", importFormatFileSupports, mApplication.GetNativeDocumentPath("Albums/"), OpenAlbumDialogDone, windowClosed);
		}

		/// <summary>
		/// Show a export dialog allowing user to specify format to export.
		/// </summary>
		/// <param name="fileSystem">File system to use to show export dialog.</param>
		public void ShowExportDialog(FileSystemPluginBase fileSystem)
		{
			this.ShowExportDialog(fileSystem, null);
		}

		public void ShowExportDialog(FileSystemPluginBase fileSystem, Action windowClosed)
		{
			mApplication.Core.FileSystem.SetPluginDevice(fileSystem);

			string exportFormatFileSupports = mApplication.Core.GetExportFormatFileSupports();
			// The pair carries the window-closed action and the album that is current now.
			// SaveAlbumDialogDone unpacks it after the dialog.
			KeyValuePair<Action, AlbumSolutionFile> callbackInfo = new KeyValuePair<Action, AlbumSolutionFile>(windowClosed, mApplication.Core.ZSController.mApplication.Core.CurrentAlbum);
			fileSystem.ShowSaveFileDialog("Export album/song", exportFormatFileSupports, mApplication.GetNativeDocumentPath("Albums/"), SaveAlbumDialogDone, callbackInfo);
		}

		/// <summary>
		/// Show a dialog allowing user to save album into a new album solution file.
		/// </summary>
		/// <param name="fileSystem"></param>
		public void ShowSaveAlbumDialog(FileSystemPluginBase fileSystem)
		{
			this.ShowSaveAlbumDialog(fileSystem, null);
		}

		public void ShowSaveAlbumDialog(FileSystemPluginBase fileSystem, Action windowClosed)
		{
			mApplication.Core.FileSystem.SetPluginDevice(fileSystem);

			string importFormatFileSupports = "Album solution|*.zssln";
			KeyValuePair<Action, AlbumSolutionFile> callbackInfo = new KeyValuePair<Action, AlbumSolutionFile>(windowClosed, mApplication.Core.ZSController.mApplication.Core.CurrentAlbum);
			fileSystem.ShowSaveFileDialog("Save album", importFormatFileSupports, mApplication.GetNativeDocumentPath("Albums/"), SaveAlbumDialogDone, callbackInfo);
		}

		/// <summary>
		/// Throws for a null file even when the dialog was cancelled. On success the close action
		/// runs first, then the album is exported with the format chosen by the file's extension.
		/// </summary>
		private void SaveAlbumDialogDone(bool success, string file, object album)
		{
			KeyValuePair<Action, AlbumSolutionFile> pair = (KeyValuePair<Action, AlbumSolutionFile>)album;

			if (file == null)
				throw new ArgumentNullException("file");

			if (pair.Value == null)
				throw new ArgumentNullException("Value");

			if (success)
			{
				if (pair.Key != null)
					pair.Key();

				AlbumSolutionFile albumFile = pair.Value;
				string oldSolutionPath = albumFile.FromAlbumFilePath;

				bool isAlbumFormat;
				BaseExportFormat exportFormat = mApplication.Core.GetExportFormat(file, out isAlbumFormat);

				// A format with settings shows a settings window, and the save runs only on Ok. A
				// format without settings saves at once.
				if (exportFormat.Settings.Count() > 0)
				{
					IWindowControl control = mApplication.Core.ControlFactory.CreateWindow(DialogButtons.OkOrCancel, (result, p) =>
					{
						if (result == DialogButtonResult.Ok)
						{
							mApplication.Core.ZSController.SaveAlbum(albumFile, file);
						}
					});
					control.Header = "Export settings";
					control.AddParameters(exportFormat.Settings, mApplication, default(BitVector8));
				}
				else
				{
					mApplication.Core.ZSController.SaveAlbum(albumFile, file);
				}
			}
		}

		/// <summary>
		/// Shows a dialog where the user can browse a existing album solution.
		/// </summary>
		/// <param name="fileSystem">File system where to get the solution file.</param>
		public void ShowOpenAlbumDialog(FileSystemPluginBase fileSystem)
		{
			this.ShowOpenAlbumDialog(fileSystem, null);
		}

		public void ShowOpenAlbumDialog(FileSystemPluginBase fileSystem, Action windowClosed)
		{
			// Same device switch as the import dialog, but the filter allows album solution files
			// only.
			mApplication.Core.FileSystem.SetPluginDevice(fileSystem);

			string importFormatFileSupports = "Album solution|*.zssln";
			fileSystem.ShowOpenFileDialog("Open album", importFormatFileSupports, mApplication.GetNativeDocumentPath("Albums/"), OpenAlbumDialogDone, windowClosed);
		}

		private void OpenAlbumDialogDone(bool success, string file, object album)
		{
			// The window-closed action runs before the open and also on cancel.
			if (file == null)
				throw new ArgumentNullException("file");

			Action windowclosed = (Action)album;
			if (windowclosed != null)
				windowclosed();

			if (success)
			{
				mApplication.Core.ZSController.OpenAlbum(file);
			}
		}

		/// <summary>
		/// Saves a album solution to its orignal location if no new file system was choosen.
		/// </summary>
		public void SaveAlbum()
		{
			SaveAlbum((Action)null);
		}

		public void SaveAlbum(Action windowClosed)
		{
			// The startup album is never written in place. The user is asked for a new location.
			if (mApplication.Core.CurrentAlbum.FromAlbumFilePath.Equals(StartupAlbumPath))
			{
				ShowSaveAlbumDialog(mApplication.Core.FileSystem.CurrentDevice, windowClosed);
			}
			else
			{
				// A forced save skips the filename check and the overwrite prompt, and the close
				// action runs right after.
				SaveAlbum(mApplication.Core.CurrentAlbum, mApplication.Core.CurrentAlbum.FromAlbumFilePath, true);
				if (windowClosed != null)
				{
					windowClosed();
				}
			}
		}

		/// <summary>
		/// Save an album solution to its solution path.
		/// </summary>
		/// <param name="album">Album to save.</param>
		[Obsolete]
		public void SaveAlbum(AlbumSolutionFile album)
		{
			// Saves to the album's solution path, through the checked path.
			if (album == null)
				throw new ArgumentNullException("album");

			SaveAlbum(album, album.SolutionPath);
		}

		/// <summary>
		/// Save an album solution to the specified file path.
		/// </summary>
		/// <param name="album">Album to save.</param>
		/// <param name="filePath">Location to save.</param>
		public void SaveAlbum(AlbumSolutionFile album, string filePath)
		{
			SaveAlbum(album, filePath, false);
		}

		public void SaveAlbum(AlbumSolutionFile album, string filePath, bool forceSave)
		{
			if (album == null)
				throw new ArgumentNullException("album");

			if (filePath == null)
				throw new ArgumentNullException("filePath");

			// The path is recorded before either branch, so the switch back to the local file
			// system after the save has it.
			BeginResetToLocalFileSystem();

			if (forceSave)
			{
				SaveAlbumeDone(DialogButtonResult.Yes, new SaveAlbumHolder(album, filePath));
			}
			else
			{
				// An unforced save checks the name and asks before overwriting, and runs on the
				// pool.
				ProcessAlbumPath(filePath, () => SaveAlbumeDone(DialogButtonResult.Yes, new SaveAlbumHolder(album, filePath)));
			}
		}

		private void ProcessAlbumPath(string filePath, Action done)
		{
			// Only the file name part is checked. An invalid name shows a warning and done never
			// runs, so no save and no loading-state change happen.
			if (ValidFileName(StringUtils.GetFilenameOrFolderNameFromFullPath(filePath), true))
			{
				this.SetLoadingState(LoadingState.None, "Start saving album.");
				mApplication.Core.Pool.AddPost(delegate()
				{
					// An existing file leads to a prompt on the context thread. The loading state
					// becomes Loaded at once, and Yes posts done back to the pool.
					if (mApplication.Core.FileSystem.PathExist(filePath))
					{
						mApplication.Core.ZSController.InvokeNowOrLater(() =>
						{
							DialogManager.Show(filePath + " already exist. Du you want to override it?", "Album already exist", DialogButtons.YesOrNo, DialogIcon.Warning, (clickedButton, parameter) =>
							{
								if (clickedButton == DialogButtonResult.Yes)
								{
									mApplication.Core.Pool.AddPost(() => done());
								}
							});
							this.SetLoadingState(LoadingState.Loaded, "failed saving album.");
						});
						return;
					}
					done();
				});
			}
		}

		private bool ValidFileName(string filePath, bool showErrorIfFailed)
		{
			// A name passes only with no slashes, at least one dot that is neither first nor last,
			// and at least 4 characters. "a.b" fails on length, "song" has no dot, ".abc" starts
			// with a dot, and "demo.zssln" passes.
			if (filePath.Contains("/") ||
				filePath.Contains("\\") ||
				filePath.IndexOf('.') == -1 ||
				filePath.StartsWith(".") ||
				filePath.EndsWith(".") ||
				filePath.Length < 4)
			{
				DialogManager.Show("Not valid filename '" + filePath + "'", "Save album", DialogIcon.Warning);
				return false;
			}
			return true;
		}

		private void SaveAlbumeDone(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				SaveAlbumHolder holder = (SaveAlbumHolder)parameter;

				// The core writes the album on the calling thread. The archive update, the loading
				// state, the local switch and OnSavedAlbum follow on the context thread, in that
				// order.
				mApplication.Core.SaveAlbum(holder.Album, holder.FilePath);

				mApplication.Core.ZSController.InvokeNowOrLater(() =>
				{
					mApplication.Core.ZSController.HostApplication.SolutionsArchiveInterface.OnUpdateItem(holder.Album);
					this.SetLoadingState(LoadingState.Loaded, "finish saving album.");
					this.EndResetToLocalFileSystemIfNessesary();
					if (this.OnSavedAlbum != null)
						this.OnSavedAlbum();
				});
			}
			else
			{
				this.SetLoadingState(LoadingState.Loaded, "Aborted saving album.");
			}
		}

		public void SaveNewAlbum(string albumPath, string albumName)
		{
			if (albumPath == null)
				throw new ArgumentNullException("albumPath");

			if (albumName == null)
				throw new ArgumentNullException("albumName");

			// With the path "Albums" and the name "Demo" the file is "Albums/Demo.zssln".
			string filePath = albumPath + "/" + albumName + ".zssln";

			ProcessAlbumPath(filePath, delegate()
			{
				// Runs only after the path checks pass. It builds a new album, then a first song
				// named after the album, then a forced save.
				AlbumSolutionFile newAlbum = mApplication.Core.ZSController.NewAlbum(filePath);
				newAlbum.Loaded(mApplication.Core.FileSystem.CurrentDevice);
				mApplication.Core.CurrentSong = this.SaveAddSong(newAlbum, albumName, true);
			});
		}

		public Song SaveAddSong(string songName)
		{
			// Adds the song to the current album and saves through the checked path.
			return SaveAddSong(mApplication.Core.ZSController.mApplication.Core.CurrentAlbum, songName, false);
		}

		/// <summary>
		/// Save curent song to new song into current album.
		/// </summary>
		/// <param name="songName">New song name.</param>
		internal Song SaveAddSong(AlbumSolutionFile inAlbum, string songName, bool forceSave)
		{
			if (songName == null)
				throw new ArgumentNullException("songName");

			// The song name is made unique within the album, and the new song becomes the current
			// song before anything is saved.
			Song newSong = mApplication.Core.ZSController.AddSong(inAlbum, songName);
			newSong.FilePath = newSong.FromAlbumFilePath;
			mApplication.Core.CurrentSong = newSong;
			// The album save may be asynchronous and may prompt when not forced, while the song
			// file below is written straight away.
			mApplication.Core.ZSController.SaveAlbum(inAlbum, inAlbum.FromAlbumFilePath, forceSave);
			mApplication.Core.ZSController.SaveSong(newSong, newSong.FromAlbumFilePath, false);

			return newSong;
		}

		public void SaveAddSongFromTemplate(string filePath, string songName, Song template)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			if (songName == null)
				throw new ArgumentNullException("songName");

			if (template == null)
				throw new ArgumentNullException("template");

			AlbumSolutionFile album = mApplication.Core.CurrentAlbum;

			// The copy goes to the album's content folder, as "<folder>/<album
			// filename>/<song>.zssong", with a unique name if taken.
			string newSongFilePath = album.SolutionFolder + "/" + album.Filename + "/" + songName + ".zssong";
			newSongFilePath = FileUtils.GetUniqueFilename(newSongFilePath);
			using (Stream stream = FileManager.OpenFile(template.FromAlbumFilePath))
			{
				FileManager.CopyFile(stream, newSongFilePath);
			}
			Song newSong = new Song(album, songName);
			newSong.Filename = StringUtils.GetFilenameFromFullPath(newSongFilePath);

			// The archive view is updated directly, not through the queue, so this must run on the
			// context thread.
			HostApplication.SolutionsArchiveInterface.OnAddItem(newSong.RootAlbum, newSong);

			// The album is saved through the checked path, which asks before overwriting the
			// existing album file.
			mApplication.Core.ZSController.SaveAlbum(album, album.SolutionPath);
		}

		public void LoadSong(Song file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// A song open clears the project but keeps the album, and the song becomes current.
			OpenAlbumOrSongInternal(file.FromAlbumFilePath, false);
		}

		private void SaveSongDone(bool success, string file, object song)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (song == null)
				throw new ArgumentNullException("song");

			// On success the song takes the chosen file's name and is saved. SaveSong throws when
			// the path differs from the song's FromAlbumFilePath.
			if (success)
			{
				Song s = (Song)song;
				string filename = StringUtils.GetFilenameFromFullPath(file);
				s.Filename = filename;
				mApplication.Core.ZSController.SaveSong(s, file, false);
			}
		}

		private void SaveSong(Song song, string filePath, bool empty)
		{
			if (!song.FromAlbumFilePath.Equals(filePath))
				throw new PrireNexHostException("SaveSong function with different file path.");

			FormatProgress progress = new FormatProgress();
			bool isAlbumFormat;
			BaseExportFormat format = mApplication.Core.GetExportFormat(filePath, out isAlbumFormat);

			// The "empty" property applies to this save only and is set back to "false"
			// afterwards.
			format.SetProperty("empty", empty ? "true" : "false");
			format.InternalSaveSong(song, progress);
			format.SetProperty("empty", "false");
		}

		#endregion

		public double Tempo
		{
			get
			{
				return mApplication.Core.Time.Tempo;
			}
			set
			{
				// Tempos below 1 are raised to 1, so 0.5 or a negative value becomes 1.
				if (value < 1)
				{
					value = 1;
				}

				mApplication.Core.Time.Tempo = value;
				InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnTempoChanged(value));
			}
		}

		public double GlobalPitch
		{
			get
			{
				return mApplication.Core.Time.GlobalPitch;
			}
			set
			{
				mApplication.Core.Time.GlobalPitch = value;
				InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnGlobalPitchChanged(value));
			}
		}

		public bool IsPlaying
		{
			get
			{
				return mApplication.Core.SoundEngine.IsPlaying;
			}
		}

		public bool IsPaused
		{
			get
			{
				return mApplication.Core.SoundEngine.IsPaused;
			}
		}

		public bool IsRecording
		{
			get
			{
				return mApplication.Core.SoundEngine.IsRecording;
			}
		}

		/// <summary>
		/// Acts as play/pause. While playing, it ends recorded takes when recording and then
		/// pauses. When paused or stopped, a recording session first creates new take references,
		/// and playback starts only if that was allowed.
		/// </summary>
		public void Play()
		{
			if (mApplication.Core.ZSController.IsPlaying)
			{
				if (mApplication.Core.ZSController.IsRecording)
				{
					FinishRecordedReferences();
				}

				mApplication.Core.ZSController.Pause();
			}
			else if (mApplication.Core.SoundEngine.IsPaused)
			{
				bool continuePlay = true;

				if (mApplication.Core.SoundEngine.IsRecording)
				{
					continuePlay = StartCreateRecordedReferences();
				}

				if (continuePlay)
				{
					this._Play();
				}
			}
			else
			{
				bool continuePlay = true;

				if (mApplication.Core.ZSController.IsRecording)
				{
					continuePlay = StartCreateRecordedReferences();
				}

				if (continuePlay)
				{
					this._Play();
				}
			}
		}

		/// <summary>
		/// The engine starts playing first, and the toolbar is told on the context thread.
		/// </summary>
		private void _Play()
		{
			mApplication.Core.SoundEngine.Play();
			InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnPlay());
			mApplication.Core.Logger.CommonLog(this, "Play");
		}

		public void Pause()
		{
			mApplication.Core.SoundEngine.Pause();
			InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnPause());
			mApplication.Core.Logger.CommonLog(this, "Pause");
		}

		public void Stop()
		{
			// Cleared first, so a stop that is not a record-once stop does not leave the flag set
			// for the next run.
			mApplication.Core.SoundEngine.StopOnCycleEnd = false;

			if (mApplication.Core.ZSController.IsRecording)
			{
				// The takes are finished before the engine stops, so the recorded audio files are
				// closed and their references enabled.
				FinishRecordedReferences();
			}

			mApplication.Core.SoundEngine.Stop();
			InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnStop());
			mApplication.Core.Logger.CommonLog(this, "Stop");
		}

		/// <summary>
		/// Toggles recording. Starting opens the start-record window, and recording begins only
		/// when that window calls RecordStarted. The flag that ends recording at the cycle end is
		/// set by RecordMode right away.
		/// </summary>
		public void Record()
		{
			if (mApplication.Core.ZSController.IsRecording)
			{
				FinishRecordedReferences();
				mApplication.Core.ZSController.StopRecord();
			}
			else
			{
				if (IsDemoBlocking())
					return;

				_Record();

				switch (this.RecordMode)
				{
					case RecordModeEnum.Once:
						mApplication.Core.SoundEngine.StopOnCycleEnd = true;
						break;
					case RecordModeEnum.Loop:
						mApplication.Core.SoundEngine.StopOnCycleEnd = false;
						break;
				}
			}
		}

		private void _Record()
		{
			// Output names are prepared before the window opens, so it shows unique file names.
			this.RefreshRecordGraphics();
			IEnumerable<IRecordableSource> recordableSources = this.GetAndReadyRecordableSources();
			mApplication.Core.Windows.ShowWindow<IWindowStartRecord>().SetData(new WindowStartRecordRun(RecordStarted), recordableSources);
		}

		private void RefreshRecordGraphics()
		{
			mApplication.Core.TrackAreaManager.RefreshRecordGraphics();
		}

		/// <summary>
		/// Gives every recordable source an output file name that is free in the album's solution
		/// folder, and writes the name back to the source.
		/// </summary>
		private IEnumerable<IRecordableSource> GetAndReadyRecordableSources()
		{
			mRecordedOutputFilenames.Clear();
			IEnumerable<IRecordableSource> recordableSources = mApplication.Core.SoundEngine.RecordableSources;
			for (int i = 0; i < recordableSources.Count(); i++)
			{
				RecordInfo info = recordableSources.ElementAt(i).RecordInformation;

				string file = info.RecordToFile;
				string extendension = null;
				// A blank or invalid name falls back to "Output" with ".wav". Otherwise the name
				// and its extension are split apart.
				if (string.IsNullOrWhiteSpace(file) || !StringUtils.ValidFilename(file))
				{
					file = "Output";
					extendension = ".wav";
				}
				else
				{
					extendension = "." + StringUtils.GetFilenameExtensionFromFullPath(file);
					file = StringUtils.GetFilenameFromFullPath(file);
					if (extendension == null)
					{
						extendension = ".wav";
					}
				}

				string result = null;
				// AddName is called again while the candidate path exists, so each source ends up
				// with a name not used on disk or by an earlier source in this pass.
				do
				{
					file = mRecordedOutputFilenames.AddName(file);

					result = mApplication.Core.CurrentAlbum.SolutionFolder + file + extendension;
				}
				while (FileManager.PathExist(result));

				info.RecordToFile = file + extendension;
				recordableSources.ElementAt(i).RecordInformation = info;
			}

			return recordableSources;
		}

		/// <summary>
		/// Lists every invalid output name in one dialog and returns false, so recording does not
		/// start. Otherwise the engine records and the toolbar is told directly, not through the
		/// queue.
		/// </summary>
		private bool RecordStarted(IEnumerable<IRecordableSource> activeRecordable)
		{
			StringBuilder errorMessage = null;
			foreach (IRecordableSource source in activeRecordable)
			{
				if (!StringUtils.ValidFilename(source.RecordInformation.RecordToFile))
				{
					if (errorMessage == null)
					{
						errorMessage = new StringBuilder();
					}
					errorMessage.AppendLine(source.RecordInformation.RecordToFile);
				}
			}
			if (errorMessage != null)
			{
				DialogManager.Show("One or more output file paths is not valid:\n\r" + errorMessage, "Invalid file paths", DialogIcon.Error);
				return false;
			}
			else
			{
				mApplication.Core.SoundEngine.Record();
				HostApplication.ToolbarInterface.OnRecord();
				mApplication.Core.Logger.CommonLog(this, "Record");
				return true;
			}
		}

		public void StopRecord()
		{
			mApplication.Core.SoundEngine.StopRecord();
			InvokeNowOrLater(() => HostApplication.ToolbarInterface.OnStopRecord());
			mApplication.Core.Logger.CommonLog(this, "Stop record.");
		}

		private Benchmark mBenchmark;

		/// <summary>
		/// Created once and cached. It wraps an instance of the "_Benchmark" synthesizer, and the
		/// `as` cast gives null when that instance is not an IBenchmarkDsp.
		/// </summary>
		public Benchmark GetBenchmark()
		{
			if (mBenchmark == null)
			{
				DspPluginInfo info = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo("_Benchmark", DspType.Synthesizer);
				BaseDspPluginInstance dsp = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(info);
				mBenchmark = new Benchmark(dsp as IBenchmarkDsp);
			}
			return mBenchmark;
		}

		/// <summary>
		/// Runs on its own thread. Each value of BenchmarkTest is run in turn with the given count,
		/// and the text gathered so far is passed to onResult on the context thread after each
		/// test.
		/// </summary>
		public void RunBenchmarkSync(int count, Action<string> onResult)
		{
			ThreadManager.RunThread("Benchmark thread", new Action(delegate()
			{
				Benchmark benchmark = this.GetBenchmark();
				StringBuilder sb = new StringBuilder();
				foreach (BenchmarkTest item in Enum.GetValues(typeof(BenchmarkTest)))
				{
					benchmark.Test = item;
					double result = benchmark.RunTest(count);
					if (result >= 0)
					{
						sb.Append(item.ToString());
						sb.Append(": ");
						sb.Append(result);
						sb.AppendLine(" ms");
					}
					else
					{
						sb.Append(item.ToString());
						sb.AppendLine(": N/A");
					}


					// The results are read here, as they stand, since the builder is appended to
					// while the queued update runs. A negative result is shown as N/A, and the
					// final onResult(null) marks the end.
					string results = sb.ToString();
					InvokeNowOrLater(() => onResult(results + Environment.NewLine + "..."));
				}
				// The final call sends the full text with "DONE!", then null to mark that no more
				// results follow.
				InvokeNowOrLater(() =>
				{
					onResult(sb + Environment.NewLine + "DONE!");
					onResult(null);
				});
			}));
		}

		/// <summary>
		/// The trial check and all creation happen under the sound lock, so the audio thread never
		/// sees a half-built take. It returns false only when the trial limit blocks recording.
		/// </summary>
		private bool StartCreateRecordedReferences()
		{
			lock (SoundEngine.SoundLocker)
			{
				if (this.IsDemoBlocking())
					return false;

				mRecordedReferences.Clear();

				ReadOnlyCollection<MixerChannel> copyChannels = mApplication.Core.SoundEngine.Mixerboard.AllMixerChannels;
				short freeTrackIndexY = mApplication.Core.SoundEngine.Sequencer.GetFirstEmptyTrackIndex();
				foreach (MixerChannel channel in copyChannels)
				{
					// For each recordable channel: a new AudioSample track on the default channel,
					// a new wave file registered as album content, and the channel's RecordedAudio
					// set so the engine writes into that file.
					if (channel.IsRecordable)
					{
						DspPluginInfo info = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo("AudioSample", DspType.Synthesizer);
						Track recordedTrack = mApplication.Core.ZSController.CreateTrack("Recorded " + mRecordedIndex++, info);
						recordedTrack.DspSynthesizer.MixerChannel = mApplication.Core.SoundEngine.Mixerboard.GetDefault();
						IAudioSample audioSample = (IAudioSample)recordedTrack.DspSynthesizer;

						AudioFilePathBase audioFile = this.CreateAudioFile(channel);
						string filename = StringUtils.GetFilenameOrFolderNameFromFullPath(audioFile.FilePath);
						FileItem fileItem = new FileItem(audioFile.FilePath, null, mApplication.Core.Library);
						ContentFile contentFile = new ContentFile(mApplication.Core, mApplication.Core.CurrentAlbum, fileItem.Path);
						mApplication.Core.InitializeAndAddContentFile(mApplication.Core.CurrentAlbum, contentFile);
						audioSample.LoadSampleUsed(audioFile, contentFile);
						AudioNotifier notifier = audioSample.GetAudioNotifier();
						channel.RecordedAudio = notifier.AudioFile;

						Pattern audioPattern = CreatePattern(recordedTrack.Name);
						mApplication.Core.ZSController.ConnectAudioPatternFromDsp(audioPattern, recordedTrack);
						// The search starts from the previous free row, so each channel's take
						// lands on its own row.
						freeTrackIndexY = mApplication.Core.SoundEngine.Sequencer.GetFirstEmptyTrackIndex(freeTrackIndexY);
						double startTick = mApplication.Core.Time.PpqPosition;
						double length = mApplication.Core.SoundEngine.Sequencer.BarLength;
						Reference recordReference = mApplication.Core.ZSController.CreateReference(audioPattern, startTick, length, freeTrackIndexY);
						// The reference starts one bar long and disabled, so the take does not
						// play back while it is being written. The buffer update lengthens it as
						// data arrives.
						recordReference.Enabled = false;
						mRecordedReferences.Add(recordReference);
						mRecordingContentFiles.Add(contentFile);
					}
				}
			}

			return true;
		}

		private bool IsDemoBlocking()
		{
			// Counts patterns only. The limit is lifted during open or save and by the full
			// version.
			if (mApplication.Core.SoundEngine.Sequencer.Patterns.Count >= PATTERN_COUNT_IN_TRIAL && !mTemporaryLicensed && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return true;
			}

			return false;
		}

		private AudioFilePathBase CreateAudioFile(MixerChannel channel)
		{
			// A wave file with the engine's current format, written to "<solution folder>/<album
			// filename>/<record file>". The path is made unique and written back by reference, and
			// the open stream is handed to the file.
			AudioFilePathBase outFileRef = new WaveFile(new WaveFileDescription());
			IAudioDescription desc = outFileRef.CreateAudioDescriptionFromSetup(mApplication.Core.SoundEngine);
			AlbumSolutionFile album = mApplication.Core.ZSController.mApplication.Core.CurrentAlbum;
			string dathPath = album.SolutionFolder + @"/" + album.Filename + @"/" + channel.RecordInformation.RecordToFile;
			Stream stream = CreateUniqueFileStream(ref dathPath);
			outFileRef.FilePath = dathPath;
			outFileRef.Create(stream, desc);
			return outFileRef;
		}

		private static Stream CreateUniqueFileStream(ref string outputFile)
		{
			// Replaces outputFile with a free name before creating the file, so an existing file
			// is never truncated.
			outputFile = RaltaToContext.GetUniqueFilenamePath(outputFile);
			return FileManager.CreateFile(outputFile);
		}

		/// <summary>
		/// Stop the recorded audio reference when record loop back.
		/// </summary>
		private void FinishRecordedReferences()
		{
			// Each channel's recording is closed and detached under the sound lock, so the audio
			// thread stops writing before the files are used.
			lock (SoundEngine.SoundLocker)
			{
				foreach (MixerChannel channel in mApplication.Core.SoundEngine.Mixerboard.AllMixerChannels)
				{
					if (channel.RecordedAudio != null)
					{
						channel.RecordedAudio.FinishRecord();
						channel.RecordedAudio = null;
					}
				}
			}

			#region Add recorded content files to the library.
			// New takes are added to the library under the Recorded folder. The folder is
			// registered and settings saved only the first time.
			if (mRecordingContentFiles.Count > 0)
			{
				string recordedFolder = mApplication.GetNativeDocumentPath("Recorded/");
				if (!mApplication.Core.Library.PathExist(recordedFolder))
				{
					mApplication.Core.Library.AddPath(recordedFolder);
					mApplication.Core.SaveSettings();
				}

				foreach (ContentFile contentFile in mRecordingContentFiles)
				{
					mApplication.Core.Library.AddFile(contentFile, recordedFolder);
				}
				mRecordingContentFiles.Clear();
			}
			#endregion

			//Enable references which is disabled not to play while recording.
			EnableRecordableReferences();
		}

		/// <summary>
		/// Once ends recording at the first loop back. Loop starts a new take on each loop back.
		/// </summary>
		public RecordModeEnum RecordMode
		{
			get;
			set;
		}

		/// <summary>
		/// On each loop back while recording, the current takes are finished. In Once mode
		/// recording and transport stop. In Loop mode new takes start, and a trial refusal stops
		/// both. Any other mode throws NotSupportedException.
		/// </summary>
		private void Sequencer_OnLoopBack()
		{
			if (mApplication.Core.SoundEngine.IsRecording)
			{
				FinishRecordedReferences();

				switch (this.RecordMode)
				{
					case RecordModeEnum.Once:
						mApplication.Core.SoundEngine.StopOnCycleEnd = false;
						this.StopRecord();
						this.Stop();
						break;
					case RecordModeEnum.Loop:
						if (!this.StartCreateRecordedReferences())
						{
							this.StopRecord();
							this.Stop();
						}
						break;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// Enables every take reference and empties the list, so the buffer update stops
		/// lengthening them.
		/// </summary>
		private void EnableRecordableReferences()
		{
			lock (SoundEngine.SoundLocker)
			{
				if (mRecordedReferences.Count > 0)
				{

					foreach (Reference reference in mRecordedReferences)
					{
						reference.Enabled = true;
					}

					mRecordedReferences.Clear();
				}
			}
		}

		/// <summary>
		/// Must run once after construction. It hooks loop-back, buffer and MIDI events, registers
		/// the master channel with the mixer room and its handlers, and builds the default project.
		/// </summary>
		public void Initialize()
		{
			mApplication.Core.SoundEngine.OnLoopBack += new Action(Sequencer_OnLoopBack);
			mApplication.Core.SoundEngine.AudioManager.OnBufferUpdate += new EventOnBuffer(AudioManager_OnBufferUpdate);
			mApplication.Core.SoundEngine.Sequencer.OnMidiMessageProcessed += Sequencer_OnMidiMessageProcessed;

			mApplication.Core.MixerboardRoom.OnCreatedMixerChannel(mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel);
			mApplication.Core.MixerboardRoom.OnMixerChannelUpdated(mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel);
			mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.OnParameterChanged += newChannel_OnParameterChanged;
			mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.OnPropertyChanged += newChannel_OnPropertyChanged;
			mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.SetDefaultValues();
			mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.RaiseOnPropertyChanged();

			this.ResetNew();

			mApplication.Core.Logger.CommonLog(this, "SolutionFormatManager initialize");
		}

		private void Sequencer_OnMidiMessageProcessed(List<SoundEngine3.MIDI.Meta.MidiMessage> messages)
		{
			mNoteTriggerManager.ProcessMessages(messages);
		}

		/// <summary>
		/// Runs on every audio buffer. The sound lock is shared with starting and finishing takes,
		/// so the list cannot change during the loop.
		/// </summary>
		private void AudioManager_OnBufferUpdate(SoundEngine3.AudioProcessing.BaseAudioBuffer output)
		{
			//Updates the length to the latest inserted channel data.
			lock (SoundEngine.SoundLocker)
			{
				if (mRecordedReferences.Count > 0)
				{
					foreach (Reference reference in mRecordedReferences)
					{
						reference.JustifyLength();
					}
				}
			}
		}

		/// <summary>
		/// The pattern is selected on the context thread, after CreatePattern's own queued
		/// selection.
		/// </summary>
		private void CreateDefaultPattern()
		{
			Pattern pattern = this.CreatePattern("Default");
			InvokeNowOrLater(() => this.SelectedPattern = pattern);

			mApplication.Core.Logger.CommonLog(this, "Created default pattern.");
		}

		/// <summary>
		/// Creates "Channel 1" and "Channel 2", within the trial limit of 4, and puts a built-in
		/// Compressor on the master channel.
		/// </summary>
		public void CreateDefaultMixerChannels()
		{
			for (int x = 0; x < 2; x++)
			{
				CreateMixerChannel("Channel " + (x + 1));
			}

			DspPluginInfo info = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo<BuiltInDspManager>("Compressor", SoundEngine3.DspPlugins.DspType.Effect);
			BaseDspPluginInstance dsp = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(info);
			AddEffect(mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel, dsp);
		}

		public void CreateDefaultTracks()
		{
			// A single track named "Default" with the "Modulizer" synthesizer. It becomes the
			// selected track on the context thread.
			DspPluginInfo drumMachineInfo = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo("Modulizer", SoundEngine3.DspPlugins.DspType.Synthesizer);

			Track track = this.CreateTrack("Default", drumMachineInfo);
			InvokeNowOrLater(() => this.SelectedTrack = track);
		}

		/// <summary>
		/// Clears the current solution to a new version.
		/// </summary>
		public void ResetClear()
		{
			// Confirmations are off during the clear and set back to true at the end, not to their
			// earlier value.
			this.AskSafety = false;

			mApplication.Core.Logger.CommonLog(this, "Start reset.");
			mApplication.Core.SoundEngine.Stop();

			// Undo history is emptied first, so the removals below cannot be undone into a cleared
			// project.
			mApplication.Core.UndoRedo.ResetWithoutDisposing();

			ReadOnlyCollection<Reference> references = mApplication.Core.SoundEngine.Sequencer.References;
			// Each loop runs backwards, because every removal shrinks the live collection being
			// indexed. References go first, then patterns, tracks and channels.
			for (int i = references.Count - 1; i >= 0; i--)
			{
				Reference reference = references[i];
				this.RemoveReference(reference);
			}

			ReadOnlyCollection<Pattern> patterns = mApplication.Core.SoundEngine.Sequencer.Patterns;
			for (int i = patterns.Count - 1; i >= 0; i--)
			{
				Pattern pattern = patterns[i];
				this.RemovePattern(pattern);
			}

			ReadOnlyCollection<Track> tracks = mApplication.Core.SoundEngine.Sequencer.Tracks;
			for (int i = tracks.Count - 1; i >= 0; i--)
			{
				Track track = tracks[i];
				this.RemoveTrack(track);
			}

			ReadOnlyCollection<MixerChannel> mixerChannels = mApplication.Core.SoundEngine.Mixerboard.MixerChannels;
			for (int i = mixerChannels.Count - 1; i >= 0; i--)
			{
				MixerChannel channel = mixerChannels[i];
				this.RemoveMixerChannel(channel);
			}

			//Clear master mixer channel effects.
			MixerChannel masterChannel = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel;
			// The master channel cannot be removed, so only its effects are removed and its values
			// reset. It is then selected.
			for (int i = masterChannel.Effects.Count - 1; i >= 0; i--)
			{
				this.DeleteEffect(masterChannel, masterChannel.Effects[i]);
			}
			masterChannel.SetDefaultValues();
			this.SelectMixerChannel(masterChannel);

			mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = null;

			this.AskSafety = true;
			mApplication.Core.Logger.CommonLog(this, "Reseted.");
		}

		private void SetDefaultGlobalSettings()
		{
			mApplication.Core.SetDefaultGlobalSettings();
			// Set through the property so the toolbar is told about the default tempo.
			this.Tempo = mApplication.Core.SoundEngine.Sequencer.Time.Tempo;
		}

		public void InvalidateTimeInfo()
		{
			// Pushes the sequencer's tempo and pitch through the properties, so the toolbar shows
			// the loaded values.
			this.Tempo = mApplication.Core.SoundEngine.Sequencer.Time.Tempo;
			this.GlobalPitch = mApplication.Core.SoundEngine.Sequencer.Time.GlobalPitch;
		}

		public void ResetNew()
		{
			// Defaults are created in order: pattern, then channels, then tracks, so the track
			// lands on a channel that exists.
			this.ResetClear();

			this.SetDefaultGlobalSettings();
			this.CreateDefaultPattern();
			this.CreateDefaultMixerChannels();
			this.CreateDefaultTracks();
		}

		public void CloseAllAlbumsAndResetClear()
		{
			// Both branches clear the project. An album, if present, is removed from the archive
			// view first.
			if (mApplication.Core.CurrentAlbum != null)
			{
				this.RemoveAlbum(mApplication.Core.CurrentAlbum);
				this.ResetClear();
			}
			else
			{
				this.ResetClear();
			}
		}

		public AlbumSolutionFile NewAlbum(string albumPath)
		{
			if (albumPath == null)
				throw new ArgumentNullException("albumPath");

			// Begin/End lift the trial limits and undo while the old project is cleared and
			// defaults are built. The archive view and camera update on the context thread.
			this.BeginOpenOrSave();
			this.CloseAllAlbumsAndResetClear();

			AlbumSolutionFile newAlbum = new AlbumSolutionFile(albumPath, mApplication.Core);
			newAlbum.FilePath = albumPath;
			this.ResetNew();

			this.EndOpenOrSave();

			InvokeNowOrLater(() =>
				{
					HostApplication.SolutionsArchiveInterface.OnAddSolution(newAlbum);
					mApplication.Core.TrackAreaManager.AnimateCameraToFillCycledObjects();
				});

			return newAlbum;
		}

		private AlbumSolutionFile AddNewAlbum(string albumName, IValraVoApplication application)
		{
			if (albumName == null)
				throw new ArgumentNullException("albumName");

			if (application == null)
				throw new ArgumentNullException("application");

			// Only one album may be open. Adding a second throws.
			if (mApplication.Core.CurrentAlbum != null)
				throw new Exception("Can not add multiplie albums.");

			AlbumSolutionFile newAlbum = new AlbumSolutionFile(albumName, application.Core);
			newAlbum.Loaded(mApplication.Core.FileSystem.CurrentDevice);
			newAlbum.Filename = albumName;

			InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnAddSolution(newAlbum));
			return newAlbum;
		}

		/// <summary>
		/// Removes a album solution from this.
		/// </summary>
		/// <param name="album"></param>
		private void RemoveAlbum(AlbumSolutionFile album)
		{
			if (album == null)
				throw new ArgumentNullException("album");

			// Removal goes ahead when confirmations are off or an album is current, and throws
			// otherwise. Every path is removed backwards, and each removal is reported to the
			// archive view.
			if (!AskSafety || mApplication.Core.CurrentAlbum != null)
			{
				for (int i = album.Paths.Count - 1; i >= 0; i--)
				{
					SolutionFile path = album.Paths[i];
					if (path is Song)
					{
						album.RemoveSong(path as Song);
					}
					else
					{
						album.RemoveFile(path);
					}
					InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnRemoveItem(album, path));
				}
				InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnRemoveSolution(album));
			}
			else
			{
				throw new Exception("Can not remove a album that not exist.");
			}
		}

		/// <summary>
		/// Perform add song without solution validation.
		/// </summary>
		private Song AddSong(AlbumSolutionFile inAlbum, string songName)
		{
			if (inAlbum == null)
				throw new ArgumentNullException("inAlbum");

			if (songName == null)
				throw new ArgumentNullException("songName");

			// The name is made unique in the album before the song is created.
			songName = inAlbum.GetUniqueSongName(songName);
			Song song = new Song(inAlbum, songName);
			InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnAddItem(song.RootAlbum, song));
			return song;
		}

		public void RemoveSong(Song song)
		{
			if (song == null)
				throw new ArgumentNullException("song");

			//Song can not be removed alone if current Song.
			if (song.RootAlbum.Songs.Count > 1)
			{
				DialogManager.Show(Language.Translate("Do you want to remove song from album?\nIt will not permanent delete it from the disk."), Language.Translate("Remove song"), DialogButtons.YesOrNo, DialogIcon.Warning, RemoveSongResult, song);
			}
			else
			{
				DialogManager.Show(Language.Translate("Can not remove the last song."), Language.Translate("Remove song"), DialogIcon.Warning);
			}
		}

		private void RemoveSongResult(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				Song song = (Song)parameter;
				AlbumSolutionFile album = song.RootAlbum;
				album.RemoveSong(song);

				//Song is not saved to the disk yet. So there is no
				//need to remove it from the disk.
				if (!album.IsInMemory)
				{
					this.SaveAlbum(album, album.SolutionPath);
				}

				InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnRemoveItem(album, song));
			}
		}

		internal void RemoveContentFile(ContentFile contentFile, bool askUser)
		{
			// Ignored while a project is loading, including a null argument, which is checked only
			// when the state is Loaded.
			if (mApplication.Core.LoadingState == LoadingState.Loaded)
			{
				if (contentFile == null)
					throw new ArgumentNullException("contentFile");

				if (askUser)
				{
					DialogManager.Show(Language.Translate("Do you want to remove content from album?\nIt will not permanent delete it from the disk."), Language.Translate("Remove song"), DialogButtons.YesOrNo, DialogIcon.Warning, RemoveContentResult, contentFile);
				}
				else
				{
					RemoveContentResult(DialogButtonResult.Yes, contentFile);
				}
			}
		}

		private void RemoveContentResult(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				ContentFile contentFile = (ContentFile)parameter;
				AlbumSolutionFile album = contentFile.RootAlbum;
				// A file no longer in the album is ignored. Otherwise every track using it is
				// removed without prompts, the file is deleted from the album's file system, and
				// the album is saved.
				if (album.ContainsFile(contentFile))
				{
					album.RemoveFile(contentFile);

					List<Track> tracksUsedCopy = ListTracksUsingContentFile(contentFile);
					bool audioSampleAskUser = this.AskSafety;
					this.AskSafety = false;
					foreach (Track track in tracksUsedCopy)
					{
						this.RemoveTrack(track);
					}
					this.AskSafety = audioSampleAskUser;

					album.LoadedFromFileSystem.DeleteFile(contentFile.FromAlbumFilePath);
					InvokeNowOrLater(() => HostApplication.SolutionsArchiveInterface.OnRemoveItem(album, contentFile));
					this.SaveAlbum();
				}
			}
		}

		/// <summary>
		/// Returns each track whose synthesizer has a content-file parameter holding this exact
		/// object. A track is listed once, and tracks appear in reverse sequencer order.
		/// </summary>
		public List<Track> ListTracksUsingContentFile(ContentFile contentFile)
		{
			List<Track> tracksUsedCopy = new List<Track>();
			for (int i = mApplication.Core.SoundEngine.Sequencer.Tracks.Count - 1; i >= 0; i--)
			{
				Track track = mApplication.Core.SoundEngine.Sequencer.Tracks[i];
				foreach (ParameterProperties property in track.DspSynthesizer.Parameters)
				{
					if (property.Flags == ParameterPropertiesFlags.ContentFileType &&
						property.RawObjectValue == contentFile)
					{
						tracksUsedCopy.Add(track);
						break;
					}
				}
			}
			return tracksUsedCopy;
		}

		public void SaveAsSong(string albumPath)
		{
			if (albumPath == null)
				throw new ArgumentNullException("albumPath");

			AlbumSolutionFile temp = mApplication.Core.CurrentAlbum;

			// Every song except the current one is removed from the in-memory album. The album and
			// that song are renamed after the target file, saved there, and opened again.
			for (int i = temp.Songs.Count - 1; i >= 0; i--)
			{
				Song song = temp.Songs[i];
				if (song != mApplication.Core.CurrentSong)
				{
					temp.RemoveSong(song);
				}
			}

			string filename = StringUtils.GetFilenameFromFullPath(albumPath);
			temp.Filename = filename;
			//Shows the song in the album view.
			mApplication.Core.CurrentSong.Filename = filename;

			mApplication.Core.ZSController.SaveAlbum(temp, albumPath);
			mApplication.Core.ZSController.OpenAlbum(albumPath);
		}

		public Track CreateTrack(string trackName, string dspType)
		{
			// The synthesizer is found by name. A name with no match gives a null info and throws
			// in CreateTrack.
			return CreateTrack(trackName, mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo(dspType, DspType.Synthesizer));
		}

		/// <summary>
		/// Creates a track for any dsp type that support track.
		/// </summary>
		public Track CreateTrack(string trackName, DspPluginInfo dspInfo)
		{
			if (trackName == null)
				throw new ArgumentNullException("trackName");

			if (dspInfo == null)
				throw new ArgumentNullException("dspInfo");

			#region Only simple version allows max tracks
			// Tracks are refused once TRACK_COUNT_IN_TRIAL exist: with the limit 4, a fifth track
			// is refused. mTemporaryLicensed lifts the limit while a project is being opened or
			// saved. A refusal returns null.
			if (mApplication.Core.SoundEngine.Sequencer.Tracks.Count >= TRACK_COUNT_IN_TRIAL && !mTemporaryLicensed && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return null;
			}
			#endregion

			// The DSP is attached before the track is registered, so the handlers and UI hooks
			// find it.
			BaseDspPluginInstance dsp = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(dspInfo);
			Track track = mApplication.Core.SoundEngine.Sequencer.CreateTrack(trackName);
			track.DspSynthesizer = dsp;
			this.CreateTrack(track);

			// The default channel is set after registration, so dsp_OnMixerChannelChanged reports
			// it to the track list.
			track.DspSynthesizer.MixerChannel = mApplication.Core.SoundEngine.Mixerboard.GetDefault();

			return track;
		}

		private void CreateTrack(Track newTrack)
		{
			// Claims a unique name. A taken name is replaced by the registry's unique form.
			newTrack.Name = mUniqueTrackNames.AddName(newTrack.Name);

			newTrack.EnabledChanged += NewTrack_EnabledChanged;
			newTrack.DspSynthesizer.OnMixerChannelChanged += new Action<BaseDspPluginInstance, MixerChannel>(dsp_OnMixerChannelChanged);

			InvokeNowOrLater(() =>
				{
					this.RaiseOnCreatedTrack(newTrack);
					HostApplication.TracksInterface.OnTrackUpdated(newTrack);
					//Just call it once to ensure UI is correct.
					dsp_OnMixerChannelChanged(newTrack.DspSynthesizer, newTrack.DspSynthesizer.MixerChannel);
				});

			// The network is told and OnTrackAdded is raised on the calling thread. The UI is
			// updated later on the context thread.
			mApplication.Core.Network.UpdateTrack(newTrack, TrackMessage.TrackActionEnum.Add);
			if (OnTrackAdded != null)
				OnTrackAdded(newTrack);

			// The plugin's OnLoaded runs now only when no project is loading. During an open it
			// runs after all objects exist.
			if (mApplication.Core.LoadingState == LoadingState.Loaded)
			{
				newTrack.DspSynthesizer.OnLoaded();
			}
		}

		private void NewTrack_EnabledChanged(Track track)
		{
			InvokeNowOrLater(() => this.HostApplication.TracksInterface.OnTrackUpdated(track));
		}

		private void AddTrackSignalListener(Track newTrack)
		{
			var listener = new NoteTriggerManager.NoteTriggerListener();
			listener.SelectedTrack = newTrack;
			listener.CallbackForTrack = TrackNoteSignal;
			// Dictionary.Add throws if the track already has a listener.
			mTracksListerner.Add(newTrack, listener);
			mNoteTriggerManager.AddListener(listener);
		}

		internal void RaiseOnCreatedTrack(Track newTrack)
		{
			AddTrackSignalListener(newTrack);

			tracksLoadedInUI.Add(newTrack);

			HostApplication.TracksInterface.OnCreatedTrack(newTrack);
			HostApplication.InstrumentRollInterface.OnAddTrack(newTrack);
			HostApplication.DrumPatternRollInterface.OnAddTrack(newTrack);
		}

		private void RaiseOnRemovedTrack(Track track)
		{
			tracksLoadedInUI.Remove(track);

			HostApplication.TracksInterface.OnRemoveTrack(track);
			HostApplication.InstrumentRollInterface.OnRemoveTrack(track);
			HostApplication.DrumPatternRollInterface.OnRemoveTrack(track);

			IWindowBase window;

			// A track edit window showing this track is closed.
			var editWindow = mApplication.Core.Windows.GetWindow<IWindowTrackEditMeta>(out window);
			if (editWindow.Track == track && window.IsOpen)
			{
				window.Close();
			}
		}

		/// <summary>
		/// Replaces a track dsp instance with new dsp instance from dsp host.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="withDspInfo"></param>
		public void ReplaceTrack(Track track, DspPluginInfo withDspInfo)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			if (withDspInfo == null)
				throw new ArgumentNullException("withDspInfo");

			BaseDspPluginInstance oldDsp = track.DspSynthesizer;
			BaseDspPluginInstance dsp = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(withDspInfo);
			// The channel handler moves from the old instance to the new one, and the old instance
			// is removed from the DSP manager.
			oldDsp.OnMixerChannelChanged -= new Action<BaseDspPluginInstance, MixerChannel>(dsp_OnMixerChannelChanged);
			mApplication.Core.SoundEngine.Sequencer.ReplaceTrack(track, dsp);
			dsp.OnMixerChannelChanged += new Action<BaseDspPluginInstance, MixerChannel>(dsp_OnMixerChannelChanged);
			// The replaced instance leaves the engine as a removed track's does.
			mApplication.Core.SoundEngine.DspPluginManager.RemoveDspInstance(oldDsp);
		}

		public void RemoveTrack(Track track)
		{
			RemoveTrack(track, false);
		}

		public void RemoveTrack(Track track, bool force)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			// A previewed track is never removed without force. The user is told instead.
			if (mApplication.Core.PatternGroups.IsPreviewTrack(track) && !force)
			{
				DialogManager.Show(Language.Translate("Can not remove previewed instrument.", new[] { track.Name }), "Delete instrument", DialogIcon.Warning);
				return;
			}

			// With force or with confirmations off, the removal runs at once. Otherwise it waits
			// for a Yes.
			if (this.AskSafety && !force)
			{
				DialogManager.Show(Language.Translate("Do you want to delete track {0}\nNo undo can be done.", new[] { track.Name }), "Delete track", DialogButtons.YesOrNo, DialogIcon.Warning, new DialogResultCallback(RemoveTrackCallback), track);
			}
			else
			{
				this.RemoveTrackCallback(DialogButtonResult.Yes, track);
			}
		}

		private void RemoveTrackCallback(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				Track track = (Track)parameter;

				if (track == null)
					throw new ArgumentNullException("track");

				if (track == null)
					throw new ArgumentException("track is not a type of Track.");

				// Undo commands that refer to the track are dropped, so undo cannot bring back a
				// track that no longer exists.
				mApplication.Core.UndoRedo.RemoveCommandsReferencedToObject(track);

				track.EnabledChanged -= NewTrack_EnabledChanged;
				track.DspSynthesizer.OnMixerChannelChanged -= new Action<BaseDspPluginInstance, MixerChannel>(dsp_OnMixerChannelChanged);

				// The name is released so a new track may use it. The UI removal is queued, but
				// the listener is removed at once.
				mUniqueTrackNames.RemoveName(track.Name);
				mApplication.Core.SoundEngine.Sequencer.RemoveTrack(track);
				mApplication.Core.SoundEngine.DspPluginManager.RemoveDspInstance(track.DspSynthesizer);

				InvokeNowOrLater(() => this.RaiseOnRemovedTrack(track));
				this.RemoteTrackSignalListener(track);
				if (OnTrackRemoved != null)
					OnTrackRemoved(track);

				track.Removed();
			}
		}

		private void RemoteTrackSignalListener(Track track)
		{
			var listerner = mTracksListerner[track];
			mTracksListerner.Remove(track);
			mNoteTriggerManager.RemoveListener(listerner);
		}

		public void SetTrackMixerChannelIndex(Track track, int mixerChannelIndex)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			// Index 0 is the master channel and n is MixerChannels[n-1], so the valid range is 0
			// to Count inclusive. With 2 channels, 0 is master, 2 is the second channel, and 3
			// throws.
			if (mixerChannelIndex < 0 || mixerChannelIndex > mApplication.Core.SoundEngine.Mixerboard.MixerChannels.Count)
				throw new IndexOutOfRangeException("Mixer channel index " + mixerChannelIndex + " was out of range. Valid range is 0 to " + mApplication.Core.SoundEngine.Mixerboard.MixerChannels.Count);

			MixerChannel newMixerChannel = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel;

			if (mixerChannelIndex > 0)
				newMixerChannel = mApplication.Core.SoundEngine.Mixerboard.MixerChannels[mixerChannelIndex - 1];

			track.DspSynthesizer.MixerChannel = newMixerChannel;
		}

		private void dsp_OnMixerChannelChanged(BaseDspPluginInstance dsp, MixerChannel newMixerChannel)
		{
			Track track = mApplication.Core.SoundEngine.Sequencer.GetTrack(dsp);
			int mixerIndex = mApplication.Core.SoundEngine.Mixerboard.GetMixerChannelIndex(newMixerChannel);

			// The UI index is the mixer index plus one, the same numbering
			// SetTrackMixerChannelIndex uses.
			InvokeNowOrLater(() => HostApplication.TracksInterface.OnMixerChannelIndexChanged(track, mixerIndex + 1));
		}

		public void EditPatternColor(Pattern pattern)
		{
			// Runs for every colour the picker reports. It stores the packed colour, then updates
			// an open pattern edit window and the pattern list.
			EventOnColorChanged callback = delegate(Color color)
			{
				pattern.Color = color.PacketSigned;
				IWindowBase window;
				var patternWindow = mApplication.Core.Windows.GetWindow<IWindowPatternEdit>(out window);
				if (window.IsOpen)
				{
					patternWindow.OnColorChanged(color);
				}
				HostApplication.PatternsInterface.OnPatternColorChanged(pattern, new Color(pattern.Color));
			};

			ShowColorPickerWindow(pattern.Name, callback);
		}

		private void ShowColorPickerWindow(string title, EventOnColorChanged callback)
		{
			mApplication.Core.Windows.ShowWindow<IWindowColorPicker>(title).SetColorChangedCallback(callback);
		}

		/// <summary>
		/// Changes a pattern name to another name.
		/// </summary>
		/// <param name="pattern"></param>
		/// <param name="newName"></param>
		public void ChangePatternName(Pattern pattern, string newName)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			if (newName == null)
				throw new ArgumentNullException("newName");

			// Null throws ArgumentNullException and blank throws ArgumentException. The pattern's
			// own name returns without change, and a name held by another pattern throws.
			if (string.IsNullOrWhiteSpace(newName))
				throw new ArgumentException("New name can not be empty or only include white spaces.");

			if (newName.Equals(pattern.Name))
				return;

			if (mUniquePatternNames.Contains(newName))
				throw new PrireNexHostException(string.Format("'{0}' already exist.", newName));

			// The old name is released before the new one is claimed.
			mUniquePatternNames.RemoveName(pattern.Name);
			pattern.Name = mUniquePatternNames.AddName(newName);

			InvokeNowOrLater(() =>
				{
					HostApplication.PatternsInterface.OnPatternUpdated(pattern);
					HostApplication.TrackAreaInterface.OnPatternUpdated(pattern);
					HostApplication.InstrumentRollInterface.OnPatternUpdated(pattern);
					HostApplication.DrumPatternRollInterface.OnPatternUpdated(pattern);
				});
		}

		public void ChangePatternColor(Pattern pattern, Color color)
		{
			// Also tells the core's drum pattern roll, which ChangePatternName does not.
			pattern.Color = color.PacketSigned;
			InvokeNowOrLater(() =>
				{
					HostApplication.PatternsInterface.OnPatternUpdated(pattern);
					HostApplication.TrackAreaInterface.OnPatternUpdated(pattern);
					HostApplication.InstrumentRollInterface.OnPatternUpdated(pattern);
					HostApplication.DrumPatternRollInterface.OnPatternUpdated(pattern);
					mApplication.Core.DrumPatternRoll.OnPatternUpdated(pattern);
				});
		}

		/// <summary>
		/// Changes a track name to another name.
		/// </summary>
		/// <param name="track"></param>
		/// <param name="newName"></param>
		public void ChangeTrackName(Track track, string newName)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			if (newName == null)
				throw new ArgumentNullException("newName");

			// Same rules as ChangePatternName, applied to the track name registry.
			if (string.IsNullOrWhiteSpace(newName))
				throw new ArgumentException("New name can not be empty or only include white spaces.");

			if (newName.Equals(track.Name))
				return;

			if (mUniqueTrackNames.Contains(newName))
				throw new PrireNexHostException(string.Format("'{0}' already exist.", newName));

			mUniqueTrackNames.RemoveName(track.Name);
			track.Name = mUniqueTrackNames.AddName(newName);

			InvokeNowOrLater(() => HostApplication.TracksInterface.OnTrackUpdated(track));
		}

		public void ChangeTrackColor(Track track, Color color)
		{
			track.Color = color.PacketSigned;
			InvokeNowOrLater(() => HostApplication.TracksInterface.OnTrackUpdated(track));
		}

		public void ChangeMixerChannelColor(MixerChannel mixerChannel, Color color)
		{
			mixerChannel.Color = color.PacketSigned;
			this.InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnMixerChannelUpdated(mixerChannel));
		}

		/// <summary>
		/// Changes a mixer channel name to another name.
		/// </summary>
		/// <param name="mixerChannel"></param>
		/// <param name="newName"></param>
		public void ChangeMixerChannelName(MixerChannel mixerChannel, string newName)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (newName == null)
				throw new ArgumentNullException("newName");

			// Same rules as ChangePatternName. The rename is also sent over the network.
			if (string.IsNullOrWhiteSpace(newName))
				throw new ArgumentException("New name can not be empty or only include white spaces.");

			if (newName.Equals(mixerChannel.Name))
				return;

			if (mUniqueMixerChannelNames.Contains(newName))
				throw new PrireNexHostException(string.Format("'{0}' already exist.", newName));

			mUniqueMixerChannelNames.RemoveName(mixerChannel.Name);
			mixerChannel.Name = mUniqueMixerChannelNames.AddName(newName);
			mApplication.Core.Network.UpdateMixerChannel(mixerChannel, MixerChannelMessage.MixerChannelActionEnum.Transform);

			InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnMixerChannelUpdated(mixerChannel));
		}

		/// <summary>
		/// Creates a new pattern.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>Create pattern, or null if error occoured.</returns>
		public Pattern CreatePattern(string name)
		{
			return this.CreatePattern(name, false);
		}

		public Pattern CreatePattern(string name, bool invisible)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (!invisible)
			{
				if (name == null)
				{
					return null;
				}
			}

			// Invisible patterns are created in the sequencer but are not named through the
			// registry, shown in the UI or sent over the network.
			Pattern pattern = mApplication.Core.SoundEngine.Sequencer.CreatePattern(name, invisible);

			//Assign color, theme is suppose to implement different version in themes.
			pattern.Color = Color.Random(120).PacketSigned;

			if (!invisible)
				CreatePattern(pattern);

			return pattern;
		}

		private void CreatePattern(Pattern pattern)
		{
			if (!pattern.IsInvisible)
			{
				// Claims a unique name and adds the pattern to the sequencer. The listener and
				// selection are set on the context thread, so a new visible pattern becomes the
				// selected pattern.
				pattern.Name = mUniquePatternNames.AddName(pattern.Name);
				mApplication.Core.SoundEngine.Sequencer.AddPattern(pattern);

				InvokeNowOrLater(() =>
					{
						RaiseOnCreatedPattern(pattern);
						HostApplication.PatternsInterface.OnPatternColorChanged(pattern, new Color(pattern.Color));

						NoteTriggerManager.NoteTriggerListener callback = new NoteTriggerManager.NoteTriggerListener();
						callback.SelectedPattern = pattern;
						callback.CallbackForPattern = PatternNoteSignal;
						mPatternListerner.Add(pattern, callback);
						mNoteTriggerManager.AddListener(callback);

						this.SelectedPattern = pattern;
					});

				mApplication.Core.Network.UpdatePattern(pattern, PatternMessage.PatternActionEnum.Add);
			}
		}

		private void PatternNoteSignal(Pattern pattern, double value)
		{
			this.HostApplication.PatternsInterface.OnMidiSignaled(pattern, value);
		}

		private void TrackNoteSignal(Track track, double value)
		{
			this.HostApplication.TracksInterface.OnMidiSignaled(track, value);
		}

		/// <summary>
		/// Creates a pattern based on PatternInfo object.
		/// </summary>
		/// <param name="patternInfo">Info where can be name and default pattern can be used.</param>
		/// <returns></returns>
		public Pattern CreatePattern(PatternInfo patternInfo)
		{
			// A real pattern is returned unchanged. Otherwise the trial check and a unique name
			// come first, and null is returned when refused.
			if (patternInfo.RealPattern != null)
				return patternInfo.RealPattern;

			string name = CreatePatternVersionValidation(patternInfo.DummyPattern.Name);
			if (name == null)
				return null;

			Pattern realPattern = mApplication.Core.PatternGroups.CreatePattern(patternInfo, false);
			realPattern.Name = name;

			return realPattern;
		}

		private string CreatePatternVersionValidation(string name)
		{
			//Only simple version allows max patterns.
			if (mApplication.Core.SoundEngine.Sequencer.Patterns.Count >= PATTERN_COUNT_IN_TRIAL && !mTemporaryLicensed && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return null;
			}

			// On success the name is claimed in the registry as well as returned.
			return mUniquePatternNames.AddName(name);
		}

		public void RemovePattern(Pattern pattern, bool force = false)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			// A previewed pattern is refused even with force.
			if (mApplication.Core.PatternGroups.IsPreviewPattern(pattern))
			{
				DialogManager.Show(Language.Translate("Can not remove previewed pattern.", new[] { pattern.Name }), "Delete pattern", DialogIcon.Warning);
				return;
			}

			if (this.AskSafety && !force)
			{
				DialogManager.Show(Language.Translate("Do you really want to delete pattern {0}\nNo undo can be done.", new[] { pattern.Name }), Language.Translate("Delete pattern."), DialogButtons.YesOrNo, DialogIcon.Warning, new DialogResultCallback(RemovePatternCallback), pattern);
			}
			else
			{
				this.RemovePatternCallback(DialogButtonResult.Yes, pattern);
			}
		}

		private void RemovePatternCallback(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				Pattern pattern = (Pattern)parameter;

				if (pattern == null)
					throw new ArgumentNullException("pattern");

				if (pattern == null)
					throw new ArgumentException("pattern is not a type of Pattern.");

				// The network is told first. Selected references to the pattern are deselected and
				// undo commands that refer to it are dropped.
				mApplication.Core.Network.UpdatePattern(pattern, PatternMessage.PatternActionEnum.Remove);
				foreach (Reference reference in pattern.BelongsToReferences)
				{
					if (mApplication.Core.TrackAreaManager.Editor.SelectorHandler.IsSelected(reference))
					{
						mApplication.Core.TrackAreaManager.Editor.SelectorHandler.RemoveSelect(reference);
					}
				}
				mApplication.Core.UndoRedo.RemoveCommandsReferencedToObject(pattern);

				if (!pattern.IsInvisible)
				{
					InvokeNowOrLater(() => RaiseOnPatternRemoved(pattern));
				}

				if (this.SelectedPattern == pattern)
				{
					this.SelectedPattern = null;
				}

				if (!pattern.IsInvisible)
				{
					mUniquePatternNames.RemoveName(pattern.Name);
				}

				// References are removed without undo, backwards, because removing shrinks
				// BelongsToReferences.
				for (int i = pattern.BelongsToReferences.Count - 1; i >= 0; i--)
				{
					Reference reference = pattern.BelongsToReferences[i];
					this.RemoveReferenceWithoutUndo(reference);
				}

				mApplication.Core.SoundEngine.Sequencer.RemovePattern(pattern);
				if (!pattern.IsInvisible)
				{
					InvokeNowOrLater(() =>
						{
							if (this.OnPatternRemoved != null)
								this.OnPatternRemoved(pattern);
						});
				}

				pattern.Removed();

				// When allowed, removing the last pattern creates a new "Default" pattern, so the
				// sequencer is never left without one.
				if (this.AutomaticCreateDefaultStuff && mApplication.Core.SoundEngine.Sequencer.Patterns.Count == 0)
				{
					this.CreateDefaultPattern();
				}
			}
		}

		public Note AddNote(Sequence inSequence, double start, double length, byte noteKey, byte velocity)
		{
			return AddNote(inSequence, start, length, noteKey, velocity, null);
		}

		/// <summary>
		/// With no command, the add runs as its own undo step. With a command, it is merged in and
		/// runs when that command is run. The note comes from the command either way.
		/// </summary>
		internal Note AddNote(Sequence inSequence, double start, double length, byte noteKey, byte velocity, BaseCommand undoCommand)
		{
			if (inSequence == null)
				throw new ArgumentNullException("inSequence");

			AddNoteCommand command = new AddNoteCommand(mApplication, inSequence, start, length, noteKey, velocity);
			if (undoCommand == null)
			{
				mApplication.Core.UndoRedo.AddAndRunCommand(command);
			}
			else
			{
				undoCommand.Merge(command);
			}
			return command.AddedNote;
		}

		public void RemoveNote(Note note, Sequence fromSequence)
		{
			RemoveNote(note, fromSequence, null);
		}


		public void RemoveNote(Note note, Sequence fromSequence, EmptyCommand command)
		{
			if (note == null)
				throw new ArgumentNullException("note");

			if (fromSequence == null)
				throw new ArgumentNullException("fromSequence");

			// Same pattern as AddNote: run now as its own step, or merge into the caller's
			// command.
			RemoveNoteCommand removeCommand = new RemoveNoteCommand(mApplication, fromSequence, note);
			if (command == null)
			{
				mApplication.Core.UndoRedo.AddAndRunCommand(removeCommand);
			}
			else
			{
				command.Merge(removeCommand);
			}
		}

		public Reference CreateReference(Pattern pattern, double start, double length, short trackIndex)
		{
			return this.CreateReference(pattern, start, length, trackIndex, null);
		}

		/// <summary>
		/// Also makes the referenced pattern the selected pattern.
		/// </summary>
		public Reference CreateReferenceAndSelectIt(Pattern pattern, double start, double length, short trackIndex)
		{
			Reference reference = this.CreateReference(pattern, start, length, trackIndex);
			this.SelectedPattern = reference.ReferencedToPattern;
			return reference;
		}

		private Reference CreateReference(Pattern pattern, double start, double length, short trackIndex, EmptyCommand referenceCommand)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			// A pattern with no reference list is treated as invalid and refused.
			if (pattern.BelongsToReferences == null)
				throw new InvalidOperationException("Pattern is not valid.");

			AddReferenceCommand command = null;
			if (referenceCommand == null)
			{
				command = new AddReferenceCommand(mApplication, pattern, start, length, trackIndex);
				mApplication.Core.UndoRedo.AddAndRunCommand(command);
			}
			else
			{
				command = new AddReferenceCommand(mApplication, pattern, start, length, trackIndex);
				referenceCommand.Merge(command);
			}

			return command.AddedReference;
		}

		public void RemoveReference(Reference reference)
		{
			RemoveReference(reference, null);
		}

		public void RemoveReference(Reference reference, EmptyCommand command)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			RemoveReferenceCommand removeCommand = new RemoveReferenceCommand(mApplication, reference);
			if (command == null)
			{
				mApplication.Core.UndoRedo.AddAndRunCommand(removeCommand);
			}
			else
			{
				command.Merge(removeCommand);
			}
		}

		/// <summary>
		/// This is an un-undoable operation. This function should be used carefully.
		/// </summary>
		/// <param name="reference"></param>
		internal void RemoveReferenceWithoutUndo(Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			RemoveReferenceCommand command = new RemoveReferenceCommand(mApplication, reference);
			//There should be no undo at this point since pattern is removed.
			command.DoExecute();
		}

		/// <summary>
		/// All removals form one undo step. Pending transforms in the track area are committed
		/// first.
		/// </summary>
		public void RemoveReferences(IEnumerable<Reference> references)
		{
			if (references == null)
				throw new ArgumentNullException("references");

			mApplication.Core.TrackAreaManager.Editor.CommingTransformingSequenceObjects();
			EmptyCommand command = new EmptyCommand("Removed references.");
			foreach (Reference reference in references)
			{
				RemoveReferenceCommand removeCommand = new RemoveReferenceCommand(mApplication, reference);
				command.Merge(removeCommand);
			}
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		public Pattern GetAudioPatternFromDsp(Track track)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			bool existedAudioPattern;
			// A new audio pattern gets a unique name and is announced to the UI. An existing one
			// is returned as it is. Both have their audio visualisation refreshed.
			Pattern audioPattern = mApplication.Core.SoundEngine.Sequencer.GetAudioPatternFromDsp(track, out existedAudioPattern);
			if (!existedAudioPattern)
			{
				audioPattern.Name = mUniquePatternNames.AddName(audioPattern.Name);
				InvokeNowOrLater(() =>
					{
						RaiseOnCreatedPattern(audioPattern);
						HostApplication.PatternsInterface.OnPatternColorChanged(audioPattern, new Color(audioPattern.Color));
					});
			}
			audioPattern.ForceUpdateAudioToVisualization();
			return audioPattern;
		}

		public void ConnectAudioPatternFromDsp(Pattern toPattern, Track track)
		{
			if (toPattern == null)
				throw new ArgumentNullException("toPattern");

			if (track == null)
				throw new ArgumentNullException("track");

			mApplication.Core.SoundEngine.Sequencer.ConnectAudioPatternFromDsp(toPattern, track);
		}

		public void InvokeLater(Action method)
		{
			// Always queued, even on the context thread, and run at the next GUI update regardless
			// of the pause. Only other threads take the lock.
			if (mApplication.Core.IsContextThreadNow)
			{
				mQueueGuiDelegatesOnlyLater.Enqueue(method);
			}
			else
			{
				lock (this)
				{
					mQueueGuiDelegatesOnlyLater.Enqueue(method);
				}
			}
		}

		public void InvokeNowOrLater(Action method)
		{
			// Runs inline on the context thread. Other threads queue the action for
			// Core_OnGUIUpdate, where it is held while paused.
			if (mApplication.Core.IsContextThreadNow)
			{
				method();
			}
			else
			{
				lock (this)
				{
					mQueueGuiDelegates.Enqueue(method);
				}
			}
		}

		/// <summary>
		/// When true, actions queued by other threads wait. Opening a project sets it while objects
		/// are built.
		/// </summary>
		public bool PauseInvokeNowOrLater { get; set; }

		public MixerChannel CreateMixerChannel(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			// Channels are refused once MIXERCHANNEL_COUNT_IN_TRIAL exist, not counting the
			// master. mTemporaryLicensed lifts the limit during open and save.
			if (mApplication.Core.SoundEngine.Mixerboard.MixerChannels.Count >= MIXERCHANNEL_COUNT_IN_TRIAL && !mTemporaryLicensed && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return null;
			}

			// A blank name becomes "Channel", which the registry then makes unique.
			if (string.IsNullOrWhiteSpace(name))
				name = "Channel";

			MixerChannel newChannel = mApplication.Core.SoundEngine.Mixerboard.CreateMixerChannel(name);
			newChannel.SetDefaultValues();
			CreateMixerChannel(newChannel);
			return newChannel;
		}

		private void CreateMixerChannel(MixerChannel newChannel)
		{
			newChannel.Name = mUniqueMixerChannelNames.AddName(newChannel.Name);
			newChannel.OnParameterChanged += newChannel_OnParameterChanged;
			newChannel.OnPropertyChanged += newChannel_OnPropertyChanged;

			InvokeNowOrLater(() => RaiseOnCreatedMixerChannel(newChannel));

			// The property change runs newChannel_OnPropertyChanged, which prepares output names
			// for the recordable sources again.
			newChannel.RaiseOnPropertyChanged();
			mApplication.Core.Network.UpdateMixerChannel(newChannel, MixerChannelMessage.MixerChannelActionEnum.Add);
		}

		internal void RaiseOnCreatedMixerChannel(MixerChannel newChannel)
		{
			mApplication.Core.MixerboardRoom.OnCreatedMixerChannel(newChannel);
			mApplication.Core.MixerboardRoom.OnMixerChannelUpdated(newChannel);
		}

		public void RemoveMixerChannel(MixerChannel mixerChannel, bool force = false)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (mApplication.Core.PatternGroups.IsPreviewMixerChannel(mixerChannel))
			{
				DialogManager.Show(Language.Translate("Can not remove previewed mixer channel.", new[] { mixerChannel.Name }), "Delete mixer channel", DialogIcon.Warning);
				return;
			}

			if (this.AskSafety && !force)
			{
				// The master channel is refused here only when asking. A forced removal reaches
				// the callback, which throws for the master.
				if (mixerChannel == mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel)
				{
					DialogManager.Show(Language.Translate("Can not delete master mixer channel."), Language.Translate("Remove mixer channel"), DialogIcon.Warning);
					return;
				}

				DialogManager.Show(Language.Translate("Do you want to remove mixer channel '{0}'\nNo undo can be done.", new[] { mixerChannel.Name }), Language.Translate("Remove mixer channel"), DialogButtons.YesOrNo, DialogIcon.Warning, new DialogResultCallback(RemoveMixerChannelCallback), mixerChannel);
			}
			else
			{
				this.RemoveMixerChannelCallback(DialogButtonResult.Yes, mixerChannel);
			}
		}

		private void RemoveMixerChannelCallback(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				MixerChannel mixerChannel = (MixerChannel)parameter;

				if (mixerChannel == null)
					throw new ArgumentNullException("mixerChannel");

				if (mixerChannel == null)
					throw new ArgumentException("mixerChannel is not a type of MixerChannel.");

				if (mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel == mixerChannel)
					throw new PrireNexHostException("It is not allowed to remove master mixer channel.");

				//Tell all using Synthesizer to move to master since mixer channel will be removed.
				for (int i = mixerChannel.Synthesizers.Count - 1; i >= 0; i--)
				{
					mixerChannel.Synthesizers[i].MixerChannel = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel;
				}

				//Remove mixer channel effects.
				bool audioSampleAskUser = this.AskSafety;
				// Effects are removed without prompts, and the earlier AskSafety value is put
				// back.
				this.AskSafety = false;
				for (int i = mixerChannel.Effects.Count - 1; i >= 0; i--)
				{
					this.DeleteEffect(mixerChannel, mixerChannel.Effects[i]);
				}
				this.AskSafety = audioSampleAskUser;

				mApplication.Core.SoundEngine.Mixerboard.RemoveChannel(mixerChannel);

				lock (SoundEngine.RenderLocker)
				{
					// The remaining channels are refreshed, because their positions changed after
					// the removal.
					foreach (MixerChannel channel in mApplication.Core.SoundEngine.Mixerboard.MixerChannels)
					{
						InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnMixerChannelUpdated(channel));
					}
				}

				mUniqueMixerChannelNames.RemoveName(mixerChannel.Name);
				mixerChannel.OnParameterChanged -= newChannel_OnParameterChanged;
				mixerChannel.OnPropertyChanged -= newChannel_OnPropertyChanged;

				mApplication.Core.Network.UpdateMixerChannel(mixerChannel, MixerChannelMessage.MixerChannelActionEnum.Delete);

				InvokeNowOrLater(() =>
				{
					mApplication.Core.MixerboardRoom.OnRemovedMixerChannel(mixerChannel);
					IWindowBase window;

					var editWindow = mApplication.Core.Windows.GetWindow<IWindowMixerChannelEditWindow>(out window);
					if (editWindow.MixerChannel == mixerChannel && window.IsOpen)
					{
						window.Close();
					}
				});
			}
		}

		/// <summary>
		/// Lookups by id are passed straight to the sequencer.
		/// </summary>
		public Track FindTrack(int id)
		{
			return mApplication.Core.SoundEngine.Sequencer.FindTrack(id);
		}

		public Pattern FindPattern(int id)
		{
			return mApplication.Core.SoundEngine.Sequencer.FindPattern(id);
		}

		public Reference FindReference(int id)
		{
			return mApplication.Core.SoundEngine.Sequencer.FindReference(id);
		}

		public Note FindNote(int id)
		{
			return mApplication.Core.SoundEngine.Sequencer.FindNote(id);
		}

		public Event FindEvent(int id)
		{
			return mApplication.Core.SoundEngine.Sequencer.FindEvent(id);
		}

		private void newChannel_OnParameterChanged(ParameterProperties parameter)
		{
			// The parameter's owner is cast to MixerChannel, so this handler is only hooked to
			// channels.
			mApplication.Core.Network.UpdateDspParameter(parameter, parameter.RawValue);
			InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnMixerChannelPropertyChanged((MixerChannel)(parameter.Owner), parameter));
		}

		private void newChannel_OnPropertyChanged()
		{
			// Any channel property change prepares the output names again, clearing their
			// registry, and an open start-record window shows the new names.
			IEnumerable<IRecordableSource> ready = this.GetAndReadyRecordableSources();

			mApplication.Core.ZSController.InvokeNowOrLater(() =>
				{
					IWindowBase window;
					var windowRecord = mApplication.Core.Windows.GetWindow<IWindowStartRecord>(out window);
					if (window.IsOpen)
					{
						windowRecord.SetData(new WindowStartRecordRun(RecordStarted), ready);
					}
				});
		}

		public void CreateAnimationFromLastParameter()
		{
			CreateAnimationFromLastParameter(null);
		}

		public void CreateAnimationFromLastParameter(Action callbackOnSuccess)
		{
			// Same trial check on pattern count, not lifted during open or save.
			if (mApplication.Core.SoundEngine.Sequencer.Patterns.Count >= PATTERN_COUNT_IN_TRIAL && !LicenseManager.IsFullVersion)
			{
				LicenseManager.TellUserToBuyIfNoFullVersion();
				return;
			}

			ParameterProperties parameter = mApplication.Core.SoundEngine.LastChangedParameter;
			if (parameter != null)
			{
				DialogManager.Show("Do you want to create animation of '" + parameter.Label + "'?", "Parameter animation", DialogButtons.YesOrNo, DialogIcon.Question,
					(DialogButtonResult clickedButton, object objParameter) =>
					{
						if (clickedButton != DialogButtonResult.Yes)
							return;
						ParameterProperties para = (ParameterProperties)objParameter;
						AddEventCommand command = new AddEventCommand(this, mApplication.Core.SoundEngine.Sequencer, para);
						mApplication.Core.UndoRedo.AddAndRunCommand(command);
						// Subscribing to OnDisposed means the automation event is removed when the
						// parameter goes away.
						para.OnDisposed += Parameter_OnDisposed;
						if (callbackOnSuccess != null)
						{
							callbackOnSuccess();
						}
					}
					, parameter);
			}
			else
			{
				DialogManager.Show("You have to touch a parameter to animate it.", "Animate parameter", DialogIcon.Warning);
			}
		}

		private void Parameter_OnDisposed(object sender, EventArgs e)
		{
			ParameterProperties parameter = (ParameterProperties)sender;
			// Unsubscribes first, so the removal runs once per parameter. The removal is an undo
			// command.
			parameter.OnDisposed -= Parameter_OnDisposed;

			RemoveParameterEventCommand command = new RemoveParameterEventCommand(this, mApplication.Core.SoundEngine.Sequencer, parameter);
			mApplication.Core.UndoRedo.AddAndRunCommand(command);
		}

		public void ShowAddNewSongWindow()
		{
			AlbumSolutionFile alubm = mApplication.Core.CurrentAlbum;
			ShowAddNewSongWindow(alubm);
		}

		public void ShowAddNewSongWindow(AlbumSolutionFile currentSolution)
		{
			// An album that has never been saved has no solution path, and a song cannot be added
			// to it.
			if (currentSolution.SolutionPath == null)
			{
				DialogManager.Show(Language.Translate("You must save the album first before you can add a new song into it."), Language.Translate("Save before add new song"), DialogButtons.Ok, DialogIcon.Warning, null);
				return;
			}

			IWindowNewAlbumSong window = mApplication.Core.Windows.ShowWindow<IWindowNewAlbumSong>(WindowNewAlbumSongAlternative.AddSong);
			InitializeNewAlbumSongWindow(window);
		}

		public void ShowNewAlbumWindow()
		{
			ShowNewAlbumWindow(null);
		}

		public void ShowNewAlbumWindow(Action windowClosed)
		{
			// The window-closed action runs before the album is created and also on cancel.
			DialogManager.SaveFile("Save new album", "Album solution|*.zssln", mApplication.GetNativeDocumentPath("Albums/"), (success, file, parameter) =>
			{
				if (windowClosed != null)
					windowClosed();
				if (success)
				{
					string filename = StringUtils.GetFilenameFromFullPath(file);
					string path = StringUtils.GetPathFromFullPath(file);

					mApplication.Core.ZSController.SaveNewAlbum(path, filename);
				}
			}, null);
		}

		private void InitializeNewAlbumSongWindow(IWindowNewAlbumSong window)
		{
			window.OnTemplateClear();

			string folder = mApplication.GetNativeDocumentPath("Templates/");
			string[] paths = FileManager.ListFiles(folder);

			this.mInitializedSongTemplates.Clear();

			// Only files ending in "zstemplate" are loaded, as metadata only.
			foreach (string path in paths)
			{
				if (path.EndsWith("zstemplate"))
				{
					Song song = new PrireNexImportFormat().LoadSongMetaData(path);

					this.mInitializedSongTemplates.Add(song);
				}
			}

			window.OnSetTemplates(this.mInitializedSongTemplates);

			string albumPath = mApplication.GetNativeDocumentPath("Albums/");

			// Falls back to the document root when the Albums folder does not exist.
			if (!FileManager.PathExist(albumPath, true))
			{
				albumPath = mApplication.GetNativeDocumentPath("");
			}

			window.OnAlbumFolderSet(albumPath);
			window.OnFilenameSet(mApplication.Core.CurrentAlbum.Filename);
		}

		public void AddNewSongWindowLoadGenre(string songGenre)
		{
			IWindowBase window;
			var addSongWindow = mApplication.Core.Windows.GetWindow<IWindowNewAlbumSong>(out window);

			addSongWindow.OnTemplateClear();
			foreach (Song song in this.mInitializedSongTemplates)
			{
				song.Genre.Equals(songGenre);
			}
		}

		/// <summary>
		/// Export the contents of a album into a song template format.
		/// </summary>
		/// <param name="song"></param>
		public void ExportToTemplate(Song song)
		{
			List<string> files = new List<string>();
			files.Add(song.FromAlbumFilePath);
			// Packs the song file and every album content file used by at least one track into a
			// .zstemplate archive under Templates. This is the file name ending the new-song
			// window reads.
			foreach (SolutionFile path in song.RootAlbum.Paths)
			{
				if (path is ContentFile)
				{
					ContentFile content = ((ContentFile)(path));
					if (this.ListTracksUsingContentFile(content).Count > 0)
					{
						files.Add(content.FromAlbumFilePath);
					}
				}
			}

			string filePath = mApplication.GetNativeDocumentPath("Templates/" + song.SongName + ".zstemplate");
			using (Stream stream = FileManager.CreateFile(filePath))
			{
				FileUtils.PackZip(stream, files);
			}
		}

		public IWindowSettings ShowSettings()
		{
			IWindowSettings window = (IWindowSettings)(mApplication.Core.Windows.ShowWindow<IWindowSettings>());
			window.Controller.InitializeOnShown(mApplication);
			return window;
		}

		public IWindowDspFinder ShowDspFinderWindow(DspType dspType, Action<DspPluginInfo> callback)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			IWindowDspFinder window = mApplication.Core.Windows.ShowWindow<IWindowDspFinder>(dspType);
			window.SetSelectedDspCallback(callback);
			return window;
		}

		public IWindowNetwork ShowNetworkWindow()
		{
			mApplication.Core.Network.SearchLocalServers();
			return mApplication.Core.Windows.ShowWindow<IWindowNetwork>();
		}

		public IAlbumPropertiesContainerWindow ShowAlbumPropertiesWindow(AlbumSolutionFile album)
		{
			IAlbumPropertiesContainerWindow win = mApplication.Core.Windows.ShowWindow<IAlbumPropertiesContainerWindow>(album);
			// The album property controls are initialised and registered only on the first show.
			// Every show passes the album to OnShown.
			if (!initIAlbumPropertiesContainerWindowOnce)
			{
				foreach(var control in mApplication.Core.Windows.AlbumPropertiesControls)
				{
					control.Initialize(win);
				}
				win.Controller.SetAlbumPropertiesTypes(mApplication.Core.Windows.AlbumPropertiesControls);
				initIAlbumPropertiesContainerWindowOnce = true;
			}
			win.OnShown(album);
			return win;
		}

		bool initIAlbumPropertiesContainerWindowOnce;

		#region Object created and removed

		internal void RaiseOnCreatedPattern(Pattern pattern)
		{
			patternLoadedInUI.Add(pattern);

			HostApplication.PatternsInterface.OnCreatedPattern(pattern);
			HostApplication.TrackAreaInterface.OnAddPattern(pattern);
			HostApplication.InstrumentRollInterface.OnAddPattern(pattern);
			HostApplication.DrumPatternRollInterface.OnAddPattern(pattern);

			OnPatternAdded(pattern);
		}

		private void RaiseOnPatternRemoved(Pattern pattern)
		{
			// The pattern is removed from the UI and its listener is taken out. A missing listener
			// only logs a warning. An edit window showing this pattern is closed.
			patternLoadedInUI.Remove(pattern);

			HostApplication.PatternsInterface.OnRemovedPattern(pattern);
			HostApplication.TrackAreaInterface.OnRemovePattern(pattern);
			HostApplication.InstrumentRollInterface.OnRemovePattern(pattern);
			HostApplication.DrumPatternRollInterface.OnRemovePattern(pattern);

			if (!mPatternListerner.ContainsKey(pattern))
			{
				Log.Warning(this, "Could not remove pattern from mPatternListener");
			}
			else
			{
				var listerner = mPatternListerner[pattern];
				mPatternListerner.Remove(pattern);
				mNoteTriggerManager.RemoveListener(listerner);
			}

			IWindowBase window;
			var windowEditPattern = mApplication.Core.Windows.GetWindow<IWindowPatternEdit>(out window);
			if (windowEditPattern.Pattern == pattern && window.IsOpen)
			{
				window.Close();
			}
		}
		#endregion

		/// <summary>
		/// Adds a effect to a mixer channel and inserts the effect last in effect stack.
		/// </summary>
		/// <param name="mixerChannel"></param>
		/// <param name="effect"></param>
		public void AddEffect(MixerChannel mixerChannel, BaseDspPluginInstance effect)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (effect == null)
				throw new ArgumentNullException("effect");

			// Both checks run under the sound lock. An effect in use elsewhere, or already on this
			// channel, throws. The add itself happens after the lock is released.
			lock (SoundEngine.SoundLocker)
			{
				if (effect.IsInUse)
					throw new PrireNexHostException(string.Format("Dsp '{0}' is already in use. It can not be added as an effect.", effect));

				if (mixerChannel.Effects.Contains(effect))
					throw new PrireNexHostException("Effect '" + effect.Name + "' already exist in mixer channel '" + mixerChannel.Name + "'");
			}

			mixerChannel.AddEffect(effect);
			InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnEffectAdded(mixerChannel, effect));

			mApplication.Core.Network.UpdateMixerChannelEffect(mixerChannel, effect, EffectMessage.EffectActionEnum.Add);
		}

		/// <summary>
		/// Deletes a effect from mixer channel.
		/// </summary>
		/// <param name="mixerChannel"></param>
		/// <param name="effectIndex"></param>
		public void DeleteEffect(MixerChannel mixerChannel, int effectIndex)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			lock (SoundEngine.SoundLocker)
			{
				// The range is checked under the sound lock. The effect is then read again outside
				// the lock.
				if (effectIndex < 0 || effectIndex >= mixerChannel.Effects.Count)
					throw new IndexOutOfRangeException("Effect index was out of range.");
			}

			DeleteEffect(mixerChannel, mixerChannel.Effects[effectIndex]);
		}

		/// <summary>
		/// Deletes a effect from mixer channel.
		/// </summary>
		/// <param name="mixerChannel"></param>
		/// <param name="effect"></param>
		public void DeleteEffect(MixerChannel mixerChannel, BaseDspPluginInstance effect, bool force = false)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (effect == null)
				throw new ArgumentNullException("effect");

			// The membership check runs under the sound lock. The removal itself may wait for the
			// user's answer.
			lock (SoundEngine.SoundLocker)
			{
				if (!mixerChannel.Effects.Contains(effect))
					throw new PrireNexHostException("Effect '" + effect.Name + "' do not exist in mixer channel '" + mixerChannel.Name + "'");
			}

			if (this.AskSafety && !force)
			{
				DialogManager.Show(Language.Translate(string.Format("Do you want to remove effect {0}\nNo undo can be done.", effect.Name), new[] { effect.Name }), "Remove effect", DialogButtons.YesOrNo, DialogIcon.Warning, new DialogResultCallback(RemoveEffectCallback), new DeleteMixerChannelEffectHolder(mixerChannel, effect));
			}
			else
			{
				this.RemoveEffectCallback(DialogButtonResult.Yes, new DeleteMixerChannelEffectHolder(mixerChannel, effect));
			}
		}

		private void RemoveEffectCallback(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				DeleteMixerChannelEffectHolder holder = (DeleteMixerChannelEffectHolder)parameter;
				MixerChannel mixerChannel = holder.MixerChannel;
				BaseDspPluginInstance effect = holder.Effect;

				// The network is told before the effect is removed. The mixer room is called
				// directly, not through the queue.
				mApplication.Core.Network.UpdateMixerChannelEffect(mixerChannel, effect, EffectMessage.EffectActionEnum.Delete);
				mixerChannel.RemoveEffect(effect);
				mApplication.Core.MixerboardRoom.OnEffectRemoved(mixerChannel, effect);
			}
		}

		/// <summary>
		/// Carries the channel and effect through the dialog's object parameter.
		/// </summary>
		private struct DeleteMixerChannelEffectHolder
		{
			public MixerChannel MixerChannel;
			public BaseDspPluginInstance Effect;

			public DeleteMixerChannelEffectHolder(MixerChannel mixerChannel, BaseDspPluginInstance effect)
			{
				this.MixerChannel = mixerChannel;
				this.Effect = effect;
			}
		}

		public void MovePatternDown(Pattern pattern)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			int patternIndex = mApplication.Core.SoundEngine.Sequencer.Patterns.IndexOf(pattern);
			if (patternIndex == -1)
				throw new PrireNexHostException("Pattern do not exist.");

			// Moves one place toward the front and stays at 0. Index 2 becomes 1, and index 0
			// stays 0.
			patternIndex--;
			if (patternIndex < 0)
			{
				patternIndex = 0;
			}

			this.SetPatternIndex(pattern, patternIndex);
		}

		public void MovePatternUp(Pattern pattern)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			int patternIndex = mApplication.Core.SoundEngine.Sequencer.Patterns.IndexOf(pattern);
			if (patternIndex == -1)
				throw new PrireNexHostException("Pattern do not exist.");

			patternIndex++;

			lock (SoundEngine3.SoundEngine.SoundLocker)
			{
				// Moves one place back and stays at the last index.
				if (patternIndex >= mApplication.Core.SoundEngine.Sequencer.Patterns.Count)
				{
					patternIndex = mApplication.Core.SoundEngine.Sequencer.Patterns.Count - 1;
				}
			}
			this.SetPatternIndex(pattern, patternIndex);
		}

		public void SetPatternIndex(Pattern pattern, int patternIndex)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");

			// Moves the pattern and tells every pattern view under the sound lock. The network is
			// told after the lock is released.
			lock (SoundEngine3.SoundEngine.SoundLocker)
			{
				if (mApplication.Core.SoundEngine.Sequencer.Patterns.Contains(pattern) == false)
					throw new PrireNexHostException("Pattern do not exist.");

				int oldIndex = mApplication.Core.SoundEngine.Sequencer.Patterns.IndexOf(pattern);
				mApplication.Core.SoundEngine.Sequencer.SetPatternIndex(pattern, patternIndex);
				mApplication.Core.ZSController.HostApplication.PatternsInterface.OnPatternIndexChanged(pattern, patternIndex);
				mApplication.Core.ZSController.HostApplication.InstrumentRollInterface.OnPatternIndexChanged(pattern, patternIndex);
				mApplication.Core.ZSController.HostApplication.TrackAreaInterface.OnPatternIndexChanged(pattern, patternIndex);
				mApplication.Core.ZSController.HostApplication.DrumPatternRollInterface.OnPatternIndexChanged(pattern, patternIndex);
			}

			mApplication.Core.Network.UpdatePattern(pattern, PatternMessage.PatternActionEnum.IndexChanged);
		}

		public void MoveTrackDown(Track track)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			int trackIndex = mApplication.Core.SoundEngine.Sequencer.Tracks.IndexOf(track);
			if (trackIndex == -1)
				throw new PrireNexHostException("Pattern do not exist.");

			// Same as MovePatternDown, for tracks.
			trackIndex--;
			if (trackIndex < 0)
			{
				trackIndex = 0;
			}

			this.SetTrackIndex(track, trackIndex);
		}

		public void MoveTrackUp(Track track)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			int trackIndex = mApplication.Core.SoundEngine.Sequencer.Tracks.IndexOf(track);
			if (trackIndex == -1)
				throw new PrireNexHostException("Pattern do not exist.");

			trackIndex++;

			lock (SoundEngine3.SoundEngine.SoundLocker)
			{
				if (trackIndex >= mApplication.Core.SoundEngine.Sequencer.Tracks.Count)
				{
					trackIndex = mApplication.Core.SoundEngine.Sequencer.Tracks.Count - 1;
				}
			}
			this.SetTrackIndex(track, trackIndex);
		}

		public void SetTrackIndex(Track track, int trackIndex)
		{
			if (track == null)
				throw new ArgumentNullException("track");

			// Moves the track and tells the track views under the sound lock, then the network.
			lock (SoundEngine3.SoundEngine.SoundLocker)
			{
				if (mApplication.Core.SoundEngine.Sequencer.Tracks.Contains(track) == false)
					throw new PrireNexHostException("Pattern do not exist.");

				int oldIndex = mApplication.Core.SoundEngine.Sequencer.Tracks.IndexOf(track);
				mApplication.Core.SoundEngine.Sequencer.SetTrackIndex(track, trackIndex);
				HostApplication.TracksInterface.OnTrackIndexChanged(track, trackIndex);
				HostApplication.InstrumentRollInterface.OnTrackIndexChanged(track, trackIndex);
				HostApplication.DrumPatternRollInterface.OnTrackIndexChanged(track, trackIndex);
			}

			mApplication.Core.Network.UpdateTrack(track, TrackMessage.TrackActionEnum.IndexChanged);
		}

		public void MoveEffectIndexUp(MixerChannel mixerChannel, BaseDspPluginInstance effect)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (effect == null)
				throw new ArgumentNullException("effect");

			int effectIndex = mixerChannel.Effects.IndexOf(effect);
			if (effectIndex == -1)
				throw new PrireNexHostException("Can not change effect index. Effect '" + effect + "' do not exist in mixer channel.");

			// "Up" means toward the front of the effect chain, so the index goes down and stays at
			// 0.
			effectIndex--;
			if (effectIndex < 0)
			{
				effectIndex = 0;
			}

			this.SetEffectIndex(mixerChannel, effect, effectIndex);
		}

		public void MoveEffectIndexDown(MixerChannel mixerChannel, BaseDspPluginInstance effect)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (effect == null)
				throw new ArgumentNullException("effect");

			int effectIndex = mixerChannel.GetEffectIndex(effect);
			if (effectIndex == -1)
				throw new PrireNexHostException("Can not change effect index. Effect '" + effect + "' do not exist in mixer channel.");

			// "Down" moves toward the end of the chain and stays at the last index.
			effectIndex++;

			lock (SoundEngine.SoundLocker)
			{
				if (effectIndex >= mixerChannel.Effects.Count)
				{
					effectIndex = mixerChannel.Effects.Count - 1;
				}
			}

			this.SetEffectIndex(mixerChannel, effect, effectIndex);
		}

		public void SetEffectIndex(MixerChannel mixerChannel, BaseDspPluginInstance effect, int effectIndex)
		{
			if (mixerChannel == null)
				throw new ArgumentNullException("mixerChannel");

			if (effect == null)
				throw new ArgumentNullException("effect");

			int oldIndex = -1;
			lock (SoundEngine.SoundLocker)
			{
				if (!mixerChannel.Effects.Contains(effect))
					throw new PrireNexHostException("Effect '" + effect.Name + "' do not exist in mixer channel '" + mixerChannel.Name + "'");

				oldIndex = mixerChannel.GetEffectIndex(effect);
				// After the move, every effect is removed from the mixer room and added again in
				// the new order. The network receives the old index.
				mixerChannel.SetEffectIndex(effect, effectIndex);
				foreach (BaseDspPluginInstance newAddeffect in mixerChannel.Effects)
				{
					mApplication.Core.MixerboardRoom.OnEffectRemoved(mixerChannel, newAddeffect);
				}
				foreach (BaseDspPluginInstance newAddeffect in mixerChannel.Effects)
				{
					mApplication.Core.MixerboardRoom.OnEffectAdded(mixerChannel, newAddeffect);
				}
			}
			mApplication.Core.Network.UpdateMixerChannelEffect(mixerChannel, effect, oldIndex, EffectMessage.EffectActionEnum.Transform);
		}

		private Reference CloneReference(Reference reference, EmptyCommand command)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			// The clone takes the pattern, start, length and track row, and is added through
			// CreateReference.
			Pattern pattern = reference.ReferencedToPattern;
			double start = reference.Start;
			double length = reference.Length;
			short trackIndex = reference.TrackStationIndex;
			return this.CreateReference(pattern, start, length, trackIndex, command);
		}

		/// <summary>
		/// Clone a reference.
		/// </summary>
		/// <param name="reference"></param>
		/// <returns></returns>
		public Reference CloneReference(Reference reference)
		{
			// The clone is its own undo step.
			return CloneReference(reference, null);
		}

		/// <summary>
		/// Opens a dialog where the user can select a album solution to open.
		/// </summary>
		public void ShowOpen()
		{
			// The filter offers song files, but the callback opens only .zssln files. Any other
			// extension throws NotSupportedException.
			string title = "Open alubm/song";
			string supports = "Album solution|*.zssln|Song file|*.zssong";
			DialogManager.OpenFile(title, supports, mApplication.GetNativeDocumentPath(""), DialogOpenSaveFileDialoigCallback, null);
		}

		public void ShowOpenOnedrive()
		{
			mApplication.Core.Windows.ShowWindow<IWindowOpenOnedrive>();
		}

		private void DialogOpenSaveFileDialoigCallback(bool success, string file, object parameter)
		{
			if (success)
			{
				string extend = StringUtils.GetFilenameExtensionFromFullPath(file);
				if ("zssln".Equals(extend))
				{
					mApplication.Core.ZSController.OpenAlbum(file);
				}
				else
				{
					throw new NotSupportedException("File extend '" + extend + "' is not supported.");
				}
			}
		}

		public void ShowSaveAs()
		{
			string title = "Save as";
			DialogManager.SaveFile(title, "Album solution|*.zssln", mApplication.GetNativeDocumentPath(""), ShowSaveAsResult, null);
		}

		private void ShowSaveAsResult(bool success, string file, object parameter)
		{
			if (success)
			{
				// Replaces the current album with one holding only the current song, saved and
				// opened at the chosen path.
				mApplication.Core.ZSController.SaveAsSong(file);
			}
		}

		public void ShowPatternEditMetaWindow(Pattern pattern)
		{
			mApplication.Core.Windows.ShowWindow<IWindowPatternEdit>(pattern);
		}

		public void ShowTrackEditMetaWindow(Track track)
		{
			mApplication.Core.Windows.ShowWindow<IWindowTrackEditMeta>(track);
		}

		public void ShowBrowseLibrary()
		{
			DialogManager.OpenFolder(Language.Translate("Browse library"), mApplication.GetNativeDocumentPath(""), BrowseLibraryDone, null);
		}

		private void BrowseLibraryDone(bool success, string file, object parameter)
		{
			if (success)
			{
				mApplication.Core.Library.AddPath(file);
			}
		}

		public void ShowFindProgramWindow(BaseDspPluginInstance dsp)
		{
			IWindowProgramFinder programFinder = mApplication.Core.Windows.ShowWindow<IWindowProgramFinder>();

			// Program metadata is loaded before the DSP is selected, so the finder lists the DSP's
			// saved programs.
			this.LoadUserProgramsMeta(dsp);
			programFinder.Controller.SelectedDsp = dsp;
		}

		public void ShowFindParameterWindow(BaseDspPluginInstance dsp)
		{
			IWindowBase window = null;
			IWindowParameterFinder windowParameterFinder = mApplication.Core.Windows.GetWindow<IWindowParameterFinder>(out window);
			windowParameterFinder.Controller.SelectedDsp = dsp;
			//Auto insert assuming this is requested by the user.
			windowParameterFinder.Controller.InsertState(true);
			window.Show(null);
			windowParameterFinder.Controller.InsertState(false);
		}

		public Pattern GetAudioPatternAndCreateContentFromExternalFile(string externalFilePath)
		{
			// The external file becomes album content, or the matching existing content is reused,
			// and then gets an audio pattern.
			ContentFile file = this.CopyFileItemToAlbum(externalFilePath);
			return this.GetAudioFromContentFile(file);
		}

		/// <summary>
		/// Returns a one to one relation between file item and content file
		/// If not found then null is returned.
		/// </summary>
		/// <param name="fileitem"></param>
		/// <returns></returns>
		public ContentFile GetContentFileByFileItem(FileItem fileitem)
		{
			// Matches on the file name first, then on file contents. A match that is not a
			// ContentFile fails the cast.
			foreach (SolutionFile solutionFile in mApplication.Core.CurrentAlbum.Paths)
			{
				if (solutionFile.Filename.Equals(StringUtils.GetFilenameFromFullPath(fileitem.Filename)))
				{
					if (FileHelper.FileEqual(solutionFile.FromAlbumFilePath, fileitem.Path))
					{
						return (ContentFile)solutionFile;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Creates a content item into the album.
		/// Or returns first content item of file.
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public ContentFile CopyFileItemToAlbum(string filepath)
		{
			// The path is wrapped in a library FileItem and handled by the FileItem overload.
			FileItem item = new FileItem(filepath, null, mApplication.Core.Library);
			return this.CopyFileItemToAlbum(item);
		}

		/// <summary>
		/// Creates a content item into the album.
		/// Or returns first content item of file.
		/// </summary>
		/// <param name="fileitem"></param>
		/// <returns></returns>
		public ContentFile CopyFileItemToAlbum(FileItem fileitem)
		{
			// Content equal to the file is reused. Otherwise a new content file is marked for a
			// lazy copy into the album and registered.
			AlbumSolutionFile album = this.mApplication.Core.CurrentAlbum;
			ContentFile existingContentFile = this.GetContentFileByFileItem(fileitem);
			if (existingContentFile != null)
				return existingContentFile;

			ContentFile file = new ContentFile(mApplication.Core, album, fileitem.Path);
			file.LazyCopyContetToAlbum();

			return mApplication.Core.InitializeAndAddContentFile(album, file);
		}

		public ContentFile CopyFileItemToAlbum(AlbumSolutionFile album, string relativePath)
		{
			ContentFile file = null;

			// Looks up by relative path and does not mark a copy, so the file is expected to be in
			// the album already.
			file = mApplication.Core.GetContentFileByFileItem(album, relativePath);
			if (file != null)
				return file;
			
			file = new ContentFile(mApplication.Core, album, relativePath);
			return mApplication.Core.InitializeAndAddContentFile(album, file);
		}

		public bool FileSupported(string path)
		{
			// Opens the file and asks the sample manager whether it can read the format. The
			// stream is disposed on both paths.
			using (Stream stream = FileManager.OpenFile(path))
			{
				if (mApplication.Core.SoundEngine.AudioSampleManager.FileSupported(stream))
				{
					return true;
				}
			}
			return false;
		}

		public Pattern GetAudioPatternFrom(FileItem fileitem)
		{
			if (fileitem == null)
				throw new ArgumentNullException("fileitem");

			// A path that exists as a folder is refused. So is an unsupported audio file. Each
			// refusal shows a warning and returns null.
			if (FileManager.PathExist(fileitem.Path, true))
			{
				DialogManager.Show("Folder unable to open.", "Audio file not supported", DialogIcon.Warning);
				return null;
			}

			if (!this.FileSupported(fileitem.Path))
			{
				DialogManager.Show(string.Format("Audio file not supported {0}", fileitem.Path), "Audio file not supported", DialogIcon.Warning);
				return null;
			}

			ContentFile file = this.GetContentFileByFileItem(fileitem);
			if (file == null)
			{
				file = this.CopyFileItemToAlbum(fileitem);
			}
			return this.GetAudioFromContentFile(file);
		}

		public Pattern GetAudioPatternFrom(ContentFile contentFile)
		{
			if (contentFile == null)
				throw new ArgumentNullException("contentFile");

			// Same two checks as the FileItem overload, applied to the content file's path.
			if (FileManager.PathExist(contentFile.FromAlbumFilePath, true))
			{
				DialogManager.Show("Folder unable to open.", "Audio file not supported", DialogIcon.Warning);
				return null;
			}

			if (!this.FileSupported(contentFile.FromAlbumFilePath))
			{
				DialogManager.Show(string.Format("Audio file not supported {0}", contentFile.FromAlbumFilePath), "Audio file not supported", DialogIcon.Warning);
				return null;
			}
			return this.GetAudioFromContentFile(contentFile);
		}

		/// <summary>
		/// Creates an AudioSample track and creates a MIDI trigger. 
		/// </summary>
		/// <param name="contentFile"></param>
		/// <returns>MIDI trigger</returns>
		private Pattern GetAudioFromContentFile(ContentFile contentFile)
		{
			//Check if the audio content file already is playing on some track
			Track track = null;

			// Looks for an existing AudioSample track whose "Filename" parameter holds content
			// with the same file name, comparing names only.
			foreach (Track test in mApplication.Core.SoundEngine.Sequencer.Tracks)
			{
				if (test.DspSynthesizer is IAudioSample)
				{
					ParameterProperties pp = ((ParameterizedAudioInstance)(test.DspSynthesizer)).FindParameter("Filename");
					if (pp.RawObjectValue is ContentFile)
					{
						ContentFile testSample = pp.RawObjectValue as ContentFile;
						string filename = StringUtils.GetFilenameOrFolderNameFromFullPath(contentFile.FromAlbumFilePath);
						if (testSample.FilenameWithExtension.Equals(filename))
						{
							track = test;
							break;
						}
					}
				}
			}

			if (track == null)
			{
				//Create the new track and synthesizer
				DspPluginInfo instance = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo("AudioSample", DspType.Synthesizer);
				// With no such track, a new AudioSample track named after the file is created,
				// routed to the master channel and given the content file.
				string filename = StringUtils.GetFilenameFromFullPath(contentFile.FromAlbumFilePath);
				track = CreateTrack(filename, instance);
				track.DspSynthesizer.MixerChannel = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel;
				(track.DspSynthesizer as IAudioSample).FilePath = contentFile;
			}

			return GetAudioPatternFromDsp(track);
		}

		public void CreateReferenceFromPoint(Pattern audioPattern, double x, double y)
		{
			if (audioPattern == null)
				throw new ArgumentNullException("audioPattern");

			if (audioPattern.BelongsToReferences == null)
				throw new InvalidOperationException("Pattern is not valid.");

			// Converts screen coordinates into a start tick and a track row. The reference is one
			// bar long.
			double start = mApplication.Core.TrackAreaManager.GetTrackPositionX(x, true);
			double length = mApplication.Core.SoundEngine.Sequencer.BarLength;
			short trackIndex = (short)(mApplication.Core.TrackAreaManager.GetTrackPositionY(y));
			this.CreateReference(audioPattern, start, length, trackIndex);
		}
		#region Terminate/Dispose

		/// <summary>
		/// Quits application.
		/// </summary>
		/// <param name="force"></param>
		/// <returns></returns>
		public bool Quit(bool force = false)
		{
			// Only the first call acts and returns true. Later calls return false until the user
			// answers No, which resets the flag.
			if (!mIsQuiting)
			{
				mIsQuiting = true;
				if (force)
				{
					QuitResult(DialogButtonResult.Yes, null);
				}
				else
				{
					DialogManager.Show("Do you really want to quit?", "Quit", DialogButtons.YesOrNo, DialogIcon.Warning, QuitResult);
				}
				return true;
			}
			return false;
		}

		public bool IsReadyToQuit
		{
			get
			{
				// True from the start of a quit until the user declines it.
				return mIsQuiting;
			}
		}

		public bool IsReleased
		{
			get
			{
				return mApplication.Core.Disposed;
			}
		}

		private void QuitResult(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				Terminate();
			}
			else
			{
				mIsQuiting = false;
			}
		}

		internal void Terminate()
		{
			// The core is disposed before the application is released.
			mApplication.Core.Dispose();
			mApplication.Release();
		}

		#endregion

		#region Events

		public event Action<Track> OnSelectedTrack;
		public event Action<Pattern> OnSelectedPattern;

		#endregion

		public Pattern SelectedPattern
		{
			get
			{
				return mSelectedPattern;
			}
			set
			{
				// Only a real change goes ahead. The field updates at once, and the UI work runs
				// on the context thread with the captured value.
				if (mSelectedPattern != value)
				{
					mSelectedPattern = value;

					Pattern temp = value;
					this.InvokeNowOrLater(() =>
					{
						mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.ClearSelection();
						mApplication.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.SelectorHandler.ClearSelection();

						mApplication.Core.InstrumentAndEventAreaManagerWrapper.SelectedPattern = temp;
						HostApplication.TrackAreaInterface.OnPatternSelected(temp);
						HostApplication.PatternsInterface.OnPatternSelected(temp);
						HostApplication.InstrumentRollInterface.OnPatternSelected(temp);
						HostApplication.DrumPatternRollInterface.OnPatternSelected(temp);

						//Update state to be correct in new pattern
						mApplication.Core.PatternGroups.SetPermanentPlayingStateForInstrumentArea();

						if (OnSelectedPattern != null)
						{
							this.OnSelectedPattern(temp);
						}
					});
				}
			}
		}

		public Track SelectedTrack
		{
			get
			{
				return mSelectedTrack;
			}
			set
			{
				// Unlike SelectedPattern, the views are told on the calling thread, not through
				// the queue.
				if (mSelectedTrack != value)
				{
					mSelectedTrack = value;
					mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = value;
					HostApplication.DrumPatternRollInterface.OnSelectTrack(value);
					HostApplication.TracksInterface.OnTrackSelected(value);

					mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = value;
					if (this.OnSelectedTrack != null)
					{
						this.OnSelectedTrack(value);
					}
				}
			}
		}

		public PatternGroup SelectedPatterGroup
		{
			get
			{
				return mSelectedPatterGroup;
			}
			set
			{
				// Reloads the overview on every set, even for the same group.
				mSelectedPatterGroup = value;
				mApplication.Core.PatternGroups.LoadPatternGroupToPatternOverview(value);
			}
		}

		public bool IsFullVersion
		{
			get { return LicenseManager.IsFullVersion; }
		}

		#region Mixer functions

		/// <summary>
		/// Queues the deselection of the previous channel and the selection of the new one on the
		/// context thread.
		/// </summary>
		public void SelectMixerChannel(MixerChannel channel)
		{
			var lastChannel = mLastSelectedChannel;
			if (lastChannel != null)
			{
				lock (SoundEngine3.SoundEngine.SoundLocker)
				{
					InvokeNowOrLater(() => 
						{
							mApplication.Core.MixerboardRoom.OnMixerChannelSelected(lastChannel, false);
							mLastSelectedChannel = null;
						});
				}
			}
			if (channel != null)
			{
				lock (SoundEngine3.SoundEngine.SoundLocker)
				{
					InvokeNowOrLater(() => mApplication.Core.MixerboardRoom.OnMixerChannelSelected(channel, true));
					mLastSelectedChannel = channel;
				}
			}
		}

		public void ShowAddSyntheziser()
		{
			this.ShowAddSyntheziser(String.Empty);
		}

		/// <summary>
		/// A blank name falls back to the plugin's name. Cancelling the finder creates nothing.
		/// </summary>
		public void ShowAddSyntheziser(string newTrackName)
		{
			mApplication.Core.ZSController.ShowDspFinderWindow(DspType.Synthesizer, (DspPluginInfo dspPlugin) =>
			{
				if (dspPlugin != null)
				{
					string name = String.IsNullOrWhiteSpace(newTrackName) ? dspPlugin.Name : newTrackName;
					mApplication.Core.ZSController.CreateTrack(name, dspPlugin);
				}
			});
		}

		/// <summary>
		/// A chosen synthesizer replaces the track's instance in place.
		/// </summary>
		public void ShowAddSyntheziser(Track replaceInTrack)
		{
			mApplication.Core.ZSController.ShowDspFinderWindow(DspType.Synthesizer, (DspPluginInfo dspPlugin) =>
			{
				if (dspPlugin != null)
				{
					ReplaceTrack(replaceInTrack, dspPlugin);
				}
			});
		}

		public void ShowAddEffect(MixerChannel addToChannel)
		{
			if (addToChannel == null)
				throw new ArgumentNullException("addToChannel");

			// The target channel is kept until the finder returns, because the callback only
			// receives the plugin info.
			mAddToChannel = addToChannel;
			mApplication.Core.ZSController.ShowDspFinderWindow(DspType.Effect, AddedEffectCallback);
		}

		private void AddedEffectCallback(DspPluginInfo newEffect)
		{
			// A cancelled finder still clears the stored channel, so a later callback cannot add
			// to it.
			if (mAddToChannel != null)
			{
				if (newEffect != null)
				{
					BaseDspPluginInstance effectInstance = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(newEffect);
					mApplication.Core.ZSController.AddEffect(mAddToChannel, effectInstance);
				}
				mAddToChannel = null;
			}
		}

		/// <summary>
		/// Sets the sound driver as default driver and start it.
		/// </summary>
		/// <param name="soundDevice"></param>
		/// <returns></returns>
		public bool SetSoundDevice(SoundDevice soundDevice)
		{
			// Picking the current device does nothing and returns false. Otherwise the settings
			// are saved and the device's plugin is started if needed. Any exception is logged,
			// shown to the user, and turned into false.
			if (mApplication.Core.SoundEngine.AudioManager.CurrentDevice != soundDevice)
			{
				try
				{
					mApplication.Core.SoundEngine.AudioManager.SetPluginDevice(soundDevice);
					mApplication.Core.mStorageManager.SaveSettings();

					if (!mApplication.Core.SoundEngine.AudioManager.CurrentDevice.PluginOwner.Started)
					{
						mApplication.Core.SoundEngine.AudioManager.CurrentDevice.PluginOwner.Start();
					}
					return true;
				}
				catch (Exception e)
				{
					string message = soundDevice.Name + " is not working properly. Check the cable to the SoundCard or reinstall the driver.\n Internal message: " + e.Message;
					Log.Error(this, message + " - Exception: " + e.Message);
					DialogManager.Show(message, "SoundDriver problem", DialogIcon.Warning);
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the MIDI driver as default driver.
		/// </summary>
		/// <param name="midiDevice"></param>
		public void SetMidiDevice(MidiInPort midiDevice)
		{
			// Null and the current device are ignored. A change is saved to the settings.
			if (midiDevice != null && mApplication.Core.SoundEngine.MidiHandler.CurrentDevice != midiDevice)
			{
				mApplication.Core.SoundEngine.MidiHandler.SetPluginDevice(midiDevice);
				mApplication.Core.mStorageManager.SaveSettings();
			}
		}

		/// <summary>
		/// Sets the Graphics driver as default driver.
		/// </summary>
		/// <param name="device"></param>
		public void SetGraphicsDevice(GraphicDeviceWrapped device)
		{
			// A device with no graphics device, or the current one, is ignored.
			if (device.GraphicDevice != null)
			{
				if (mApplication.Core.GraphicsManager.CurrentDevice.GraphicDevice != device.GraphicDevice)
				{
					mApplication.Core.GraphicsManager.SetPluginDevice(device);
					mApplication.Core.mStorageManager.SaveSettings();
				}
			}
		}

		#endregion


		public void ShowFeedbackWindow()
		{
			mApplication.Core.Windows.ShowWindow<IWindowUserFeedbacks>();
		}

		public void SendFeedback(FeedbackData feedback)
		{
			// Any failure while sending is reported as a possible lost connection.
			try
			{
				mApplication.Core.PrireNexAccount.SendFeedback(feedback);
				mApplication.HostWindow.ShowPage<IWebbrowserInterface>();
			}
			catch (Exception)
			{
				DialogManager.Show("Failed to send feedback, sure you have internet connection?", "Send feedback", DialogIcon.Error);
			}
		}

		/// <summary>
		/// The values needed to recreate a note. The sequence is not kept, so paste targets the
		/// instrument area's current sequence.
		/// </summary>
		private struct NoteSnapshot
		{
			internal byte NoteKey;
			internal byte Velocity;
			internal sbyte Pan;
			internal double Start;
			internal double Length;

			public NoteSnapshot(Note note)
			{
				this.NoteKey = note.NoteKey;
				this.Velocity = note.Velocity;
				this.Pan = note.Pan;
				this.Start = note.Start;
				this.Length = note.Length;
			}
		}

		/// <summary>
		/// Keeps the pattern object itself, so a paste creates references to the same pattern.
		/// </summary>
		private struct ReferenceSnapshot
		{
			internal short TrackStationIndex;
			internal double TickStart;
			internal double TickLength;
			internal double TickDisplayLength;
			internal bool AutoJustifyLength;
			internal Pattern ReferencedToPattern;

			public ReferenceSnapshot(Reference reference)
			{
				this.TrackStationIndex = reference.TrackStationIndex;
				this.TickStart = reference.Start;
				this.TickLength = reference.Length;
				this.TickDisplayLength = reference.DisplayLength;
				this.AutoJustifyLength = reference.AutoJustifyLength;
				this.ReferencedToPattern = reference.ReferencedToPattern;
			}
		}

		#region Nested class

		/// <summary>
		/// Waits for two events: the save-to-local dialog (RaiseDone1) and the end of loading
		/// (RaiseDone2). OnDone fires on whichever comes second, and only if the dialog succeeded.
		/// </summary>
		private class _special
		{
			public bool Succeded;
			public bool Done1 { get; private set; }
			public bool Done2 { get; private set; }
			public event Action OnDone;

			public void RaiseDone1()
			{
				Done1 = true;
				if (Succeded && Done1 && Done2)
				{
					OnDone();
				}
			}

			public void RaiseDone2()
			{
				Done2 = true;
				if (Succeded && Done1 && Done2)
				{
					OnDone();
				}
			}
		}

		/// <summary>
		/// Carries the album and path through a callback's object parameter to SaveAlbumeDone.
		/// </summary>
		private struct SaveAlbumHolder
		{
			public AlbumSolutionFile Album;
			public string FilePath;

			public SaveAlbumHolder(AlbumSolutionFile album, string filePath)
			{
				this.Album = album;
				this.FilePath = filePath;
			}
		}

		/// <summary>
		/// Enabled allows in-place pasting. CopiedReferenceNewPoint is the span's end tick and
		/// lowest row or key. OriginalMoveForwardX is the span width. MoveForwardX is the offset
		/// for the next in-place paste.
		/// </summary>
		private struct PastObjectInfo
		{
			public bool Enabled;
			public Vector2 CopiedReferenceNewPoint;
			public double MoveForwardX;
			public double OriginalMoveForwardX;
		}
		#endregion
	}
}
