/*
 * Manages the pattern groups shown in the pattern overview. One built-in group mirrors the
 * patterns of the loaded song, and the other groups are backed by folders of ".zspattern" preset
 * files. Switching groups removes the old group's entries from the overview and adds the new ones;
 * preset files are parsed into dummy patterns for display. Presets are saved as node files with
 * Patterns, Synthesizers and MixerChannels children, and loaded back either as dummies or as real
 * patterns whose tracks and mixer channels are tracked as previews. PlayPattern and StopPattern
 * move entries in and out of the sequencer's permanent play, and Initialize must run after
 * construction to create the built-in groups and hook the controller's pattern events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using ValraVo.PageControls;
using static SharpDepend.Manager;
using SharpDepend;
using ValraVo.ApplicationInterface;
using ValraVo.Utils;
using System.IO;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.DspPlugins.Attributes;
using SharpDepend.Datatypes;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core.Formats;

namespace ValraVo
{
    /// <summary>
    /// Provides methods for the PatternManager and the PatternOverview.
    /// </summary>
    public class PatternGroupManager : IInternalEngineClass
    {
        /// <summary>
        /// Application given to the constructor; every later call reaches the core, sequencer,
        /// controller and host interfaces through it.
        /// </summary>
        private IValraVoApplication mApplication;
        /// <summary>
        /// All loaded pattern groups.
        /// </summary>
        public ReadOnlyCollection<PatternGroup> PatternGroups { get; private set; }
        /// <summary>
        /// Backing list for PatternGroups; the read-only wrapper is a view over this same list, so
        /// it reflects later changes.
        /// </summary>
        private List<PatternGroup> mPatternGroups;
        /// <summary>
        /// The current loaded pattern group.
        /// </summary>
        private PatternGroup mCurrentGroup;
        /// <summary>
        /// A special group which always contains the patterns of the current loaded song.
        /// </summary>
        public PatternGroup PatternOnCurrentSong { get; private set; }
        /// <summary>
        /// The default pattern pattern group;
        /// </summary>
        public PatternGroup DefaultGroup { get; private set; }
        /// <summary>
        /// The online pattern group;
        /// </summary>
        public PatternGroup OnlineGroup { get; private set; }
        /// <summary>
        /// A list of patterns which are currently played.
        /// This applies for patterns in the current loaded song and pattern presets
        /// which are currently loaded (playing patterns).
        /// </summary>
        public IList<PatternInfo> CurrentPlayingPatterns { get { return mPlayingPatterns; } }
        /// <summary>
        /// Entries currently in permanent play, including idled ones; PlayPattern adds them,
        /// StopPattern removes them, and PlayPattern rejects a duplicate.
        /// </summary>
        private List<PatternInfo> mPlayingPatterns = new List<PatternInfo>();
        /// <summary>
        /// Maps each registered song pattern to its entry; only AddPatternInternal adds here,
        /// always with FromSong set, so the song-pattern methods use this map to recognise song
        /// patterns.
        /// </summary>
        private Dictionary<Pattern, PatternInfo> mPatterns = new Dictionary<Pattern, PatternInfo>();
        /// <summary>
        /// Handed to the import format during each preset load and emptied by EndLoad, so every
        /// load starts with an empty set.
        /// </summary>
        private HashSet<int> mDspNotFound = new HashSet<int>();
        private List<string> mProblems = new List<string>();
        /// <summary>
        /// Within the pattern previewes, some patterns, track and mixerchannels gets instantiated.
        /// To not stop it later, they must be listed in here.
        /// </summary>
        private List<Pattern> mPreviewPatterns = new List<Pattern>();
        /// <summary>
        /// Tracks and mixer channels created by real preset loads, kept alongside mPreviewPatterns;
        /// StopPattern checks membership and drops the entries it tears down.
        /// </summary>
        private List<Track> mPreviewTracks = new List<Track>();
        private List<MixerChannel> mPreviewMixerChannels = new List<MixerChannel>();
        /// <summary>
        /// Tint applied to a loaded preset's pattern, tracks and mixer channels; StopPattern
        /// replaces it with default colors, or a random pattern color, when contents are kept.
        /// </summary>
        private readonly Color PREVIEWED_COLOR = new Color(150, 255, 200, 0);

        /// <summary>
        /// Inits the manager.
        /// </summary>
        public PatternGroupManager(IValraVoApplication application)
        {
            mPatternGroups = new List<PatternGroup>();
            this.mApplication = application;
            // The list is created before it is wrapped, so PatternGroups always views the list the
            // manager fills.
            this.PatternGroups = new ReadOnlyCollection<PatternGroup>(mPatternGroups);
        }

        /// <summary>
        /// Must run before the controller raises pattern events, because AddPattern and
        /// RemovePattern compare mCurrentGroup against PatternOnCurrentSong, which is created here.
        /// </summary>
        public void Initialize(IValraVoApplication application)
        {
            PatternOnCurrentSong = new PatternGroup();
            PatternOnCurrentSong.Name = "In current song";
            application.Core.ZSController.HostApplication.PatternOverviewInterface.OnAddedPatternGroup(PatternOnCurrentSong);
            DefaultGroup = new PatternGroup();
            DefaultGroup.Name = "Default";
            application.Core.ZSController.HostApplication.PatternOverviewInterface.OnAddedPatternGroup(DefaultGroup);
            // mCurrentGroup is still null, so nothing is removed; only sequencer patterns already
            // registered through AddPatternInternal appear in the overview.
            LoadPatternGroupToPatternOverview(PatternOnCurrentSong);
            // Subscribed after the initial load, so later song patterns arrive through the event
            // handlers.
            application.Core.ZSController.OnPatternAdded += AddPattern;
            application.Core.ZSController.OnPatternRemoved += RemovePattern;
            // The quick-record button starts disabled; SetPermanentPlayingStateForInstrumentArea
            // switches it to Standby only while the selected pattern plays permanently.
            mApplication.Core.ZSController.HostApplication.InstrumentRollInterface.OnQuickRecordButtonStateChanged(QickRecordButtonState.DisabledAndStandby);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a pattern never registered through AddPatternInternal
        /// throws KeyNotFoundException.
        /// </summary>
        internal PatternInfo GetPatternInfo(Pattern pattern)
        {
            return mPatterns[pattern];
        }

        internal PatternInfo AddPatternInternal(Pattern pattern)
        {
            // Song entries get null where preset entries get their file path, and they belong to
            // the song group.
            PatternInfo info = new PatternInfo(null, PatternOnCurrentSong);
            info.FromSong = true;
            info.RealPattern = pattern;
            // Registration happens whatever group is displayed; Dictionary.Add throws if the same
            // pattern is registered twice.
            mPatterns.Add(pattern, info);
            PatternOnCurrentSong.PatternInfos.Add(info);
            return info;
        }

        private void AddPattern(Pattern pattern)
        {
            // A new song pattern is registered and shown only while the song group is the
            // displayed group.
            if(mCurrentGroup == PatternOnCurrentSong)
            {
                PatternInfo info = AddPatternInternal(pattern);
                mApplication.Core.PattarnOverviewManager.AddPattern(info);
            }
        }

        private void RemovePattern(Pattern pattern)
        {
            if (mCurrentGroup == PatternOnCurrentSong)
            {
                // The indexer throws if the pattern was never registered, so removal relies on the
                // same condition having held when it was added.
                PatternInfo info = mPatterns[pattern];
                mPatterns.Remove(pattern);
                PatternOnCurrentSong.PatternInfos.Remove(info);
                mApplication.Core.PattarnOverviewManager.RemovePattern(info);
            }
        }

        /// <summary>
        /// Initializes the patterns overview and loads all pattern presets from the application folder 
        /// into this one.
        /// </summary>
        public void LoadPatternGroupToPatternOverview(PatternGroup group)
        {
            // Selecting the group already shown does nothing; otherwise the old group's overview
            // entries are torn down before the new group's are added.
            if(group != mCurrentGroup)
            {
                if(mCurrentGroup != null)
                {
                    if(mCurrentGroup == PatternOnCurrentSong)
                    {
                        // For the song group only the overview entries go; the patterns and their
                        // mPatterns entries stay because they belong to the song.
                        foreach (Pattern pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
                        {
                            if (mPatterns.ContainsKey(pattern))
                            {
                                PatternInfo info = mPatterns[pattern];
                                mApplication.Core.PattarnOverviewManager.RemovePattern(info);
                            }
                        }
                    }
                    else
                    {
                        foreach (PatternInfo info in mCurrentGroup.PatternInfos)
                        {
                            // For a preset group the dummy pattern of each entry is removed
                            // through the controller, with AskSafety turned off only around that
                            // call and restored right after.
                            mApplication.Core.ZSController.AskSafety = false;
                            mApplication.Core.ZSController.RemovePattern(info.DummyPattern, false);
                            mApplication.Core.ZSController.AskSafety = true;
                            mApplication.Core.PattarnOverviewManager.RemovePattern(info);
                        }
                    }
                }

                // Updated before the entries are added, so from here on the event handlers follow
                // the new group.
                mCurrentGroup = group;
                if(group == PatternOnCurrentSong)
                {
                    // Entries are added in the sequencer's pattern order, skipping patterns that
                    // have no mPatterns entry.
                    foreach(Pattern pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
                    {
                        if(mPatterns.ContainsKey(pattern))
                        {
                            PatternInfo info = mPatterns[pattern];
                            mApplication.Core.PattarnOverviewManager.AddPattern(info);
                        }
                    }
                }
                else
                {
                    // Rebuilds group.PatternInfos from disk in place, so the returned list is not
                    // needed here.
                    GetPatternInfos(group);
                    foreach (PatternInfo info in group.PatternInfos)
                    {
                        mApplication.Core.PattarnOverviewManager.AddPattern(info);
                    }
                }
            }
        }

        /// <summary>
        /// The folder is created when missing, then the group's list is cleared and refilled with
        /// one entry per file ending in ".zspattern". For example, a folder with "Bass.zspattern"
        /// and "notes.txt" yields one entry. Each file is fully parsed as a dummy pattern
        /// immediately, so opening a large group reads every preset.
        /// </summary>
        private List<PatternInfo> GetPatternInfos(PatternGroup group)
        {
            string selectedGroup = group.Name;
            string path = GetPatternGroupPath(selectedGroup);
            if (!FileManager.PathExist(path, true) && !FileManager.PathExist(path, true))
                FileManager.CreateFolder(path);
            string[] strFiles = FileManager.ListFiles(path);
            List<PatternInfo> loadedPatternInfos = new List<PatternInfo>(strFiles.Length);
            group.PatternInfos.Clear();
            for (int i = 0; i < strFiles.Length; i++)
            {
                string file = strFiles[i];
                if (file.EndsWith(".zspattern"))
                {
                    Pattern dummyPattern = CreatePattern(file, true);
                    PatternInfo info = new PatternInfo(file, group);
                    info.DummyPattern = dummyPattern;
                    loadedPatternInfos.Add(info);
                    group.PatternInfos.Add(info);
                }
            }
            return loadedPatternInfos;
        }

        private string GetPatternGroupPath(string patternGroupName)
        {
            // The group name becomes a subfolder, e.g. "Default" maps to the document path for
            // "PatternPresets/Default/".
            return mApplication.GetNativeDocumentPath("PatternPresets/" + patternGroupName + "/");
        }
        /// <summary>
        /// Saves the pattern to a file and adds it to the patterns overview.
        /// </summary>
        public void AddPattern(PatternGroup toGroup, Pattern pattern)
        {
            // Unlike the event handler of the same name, this overload writes the pattern as a
            // preset file, creating the group folder on first use.
            string patternGroupPath = GetPatternGroupPath(toGroup.Name);
            if (!FileManager.PathExist(patternGroupPath, true))
                FileManager.CreateFolder(patternGroupPath);
            // The file name is the pattern name plus ".zspattern", the extension GetPatternInfos
            // filters on.
            string patternPath = GetPatternInfoFile(pattern, patternGroupPath);
            // The root is named "PatternPreset" and the children "Patterns", "Synthesizers" and
            // "MixerChannels", the same names CreatePattern checks and looks up when loading.
            CustomNodeFile nodeFile = new CustomNodeFile(new SimpleC2());
            nodeFile.Name = "PatternPreset";
            using (Stream stream = FileManager.CreateFile(patternPath))
            {
                CustomNode patternNode = new CustomNode(nodeFile);
                patternNode.Name = "Patterns";
                SavePattern(pattern, patternNode);
                CustomNode synthesizers = new CustomNode(nodeFile);
                synthesizers.Name = "Synthesizers";
                SaveSynthesizer(pattern, synthesizers);
                CustomNode mixerChannels = new CustomNode(nodeFile);
                mixerChannels.Name = "MixerChannels";
                SaveMixerChannel(pattern, mixerChannels);
                nodeFile.Save(stream);
            }
            // Only the song group is updated in the overview at once, via the mPatterns indexer,
            // so the pattern must be a registered song pattern there; other groups see the new
            // file the next time GetPatternInfos lists their folder.
            if (toGroup == PatternOnCurrentSong)
            {
                PatternInfo info = mPatterns[pattern];
                mApplication.Core.PattarnOverviewManager.AddPattern(info);
            }
        }

        private static string GetPatternInfoFile(Pattern pattern, string patternGroupPath)
        {
            return patternGroupPath + "/" + pattern.Name + ".zspattern";
        }

        private static void SavePattern(Pattern pattern, CustomNode nodeFile)
        {
            PrireNexExportFormat.SavePattern(nodeFile, pattern);
        }

        /// <summary>
        /// Writes the synthesizer of each sequence's track, with EmbeddedContentAttribute
        /// temporarily set to true only for the duration of the save.
        /// </summary>
        private static void SaveSynthesizer(Pattern pattern, CustomNode synthesizersNode)
        {
            foreach (Sequence sequence in pattern.Sequences)
            {
                Track track;
                track = sequence.ReferencedToTrack;
                track.DspSynthesizer.BeginSetTemporaryValue<EmbeddedContentAttribute>(true);
                    PrireNexExportFormat.SaveSynthesizer(synthesizersNode, track);
                track.DspSynthesizer.EndSetTemporaryValue<EmbeddedContentAttribute>();
            }
        }

        /// <summary>
        /// Sequences that share a mixer channel write it once; for sequences on channels A, A and
        /// B, only A and B are written.
        /// </summary>
        private static void SaveMixerChannel(Pattern pattern, CustomNode mixerChannelsNode)
        {
            HashSet<MixerChannel> mixerChannelsSaved = new HashSet<MixerChannel>();//split alle Mixerchannels auf. Einige Sequenzen haben das gleiche Mixerchannel.
            foreach (Sequence sequence in pattern.Sequences)
            {
                MixerChannel mixerChannel = sequence.ReferencedToTrack.DspSynthesizer.MixerChannel;
                if(!mixerChannelsSaved.Contains(mixerChannel))
                {
                    PrireNexExportFormat.SaveMixerChannel(sequence.ReferencedToTrack.DspSynthesizer.MixerChannel, mixerChannelsNode);
                    mixerChannelsSaved.Add(mixerChannel);
                }
            }
        }
        /// <summary>
        /// Plays a song pattern permanently.
        /// </summary>
        public bool PlaySongPattern(Pattern pattern)
        {
            // An unregistered pattern throws before anything else is checked.
            if (!mPatterns.ContainsKey(pattern))
                throw new Exception("Pattern do not exist in pattern group. Can not play it.");
            // A pattern already in permanent play but idled is only un-idled and reported as
            // started; the FromSong check and PlayPattern are skipped, and mPlayingPatterns is
            // unchanged because the entry never left it.
            if (mApplication.Core.SoundEngine.Sequencer.IsPermanentPatternIdle(pattern))
            {
                mApplication.Core.SoundEngine.Sequencer.SetPermanentPatternIdle(pattern, false);
                SetPermanentPlayingStateForInstrumentArea();
                return true;
            }
            PatternInfo info = mPatterns[pattern];
            if (!info.FromSong)
                throw new Exception("Pattern is not from the song. Can not play it.");
            return PlayPattern(info);
        }
        /// <summary>
        /// Mutes a song pattern permanently.
        /// </summary>
        public void IdleSongPattern(Pattern pattern)
        {
            // Idling keeps the pattern in permanent play and in mPlayingPatterns;
            // GetSongPatternState then reports Idle and PlaySongPattern can resume it.
            mApplication.Core.SoundEngine.Sequencer.SetPermanentPatternIdle(pattern, true);
            SetPermanentPlayingStateForInstrumentArea();
        }
        /// <summary>
        /// Gets the state of the song pattern <see cref="PermanentPatternStatus"/>.
        /// </summary>
        public PermanentPatternStatus GetSongPatternState(Pattern pattern)
        {
            // Three states from the sequencer: not in permanent play gives Stopped, present and
            // idled gives Idle, present otherwise gives Playing. The pattern need not be
            // registered here.
            if (mApplication.Core.SoundEngine.Sequencer.PermanentPatternContains(pattern))
            {
                if (mApplication.Core.SoundEngine.Sequencer.IsPermanentPatternIdle(pattern))
                {
                    return PermanentPatternStatus.Idle;
                }
                return PermanentPatternStatus.Playing;
            }
            return PermanentPatternStatus.Stopped;
        }
        /// <summary>
        /// Plays the given pattern permanently.
        /// </summary>
        /// <param name="patternInfo"></param>
        public bool PlayPattern(PatternInfo patternInfo)
        {
            // The same entry cannot be started twice; a song entry plays its RealPattern directly,
            // while a preset entry first needs a real pattern loaded.
            if (mPlayingPatterns.Contains(patternInfo))
                throw new AlreadyExistException("PatternInfo");
            if (patternInfo.FromSong)
            {
                mApplication.Core.SoundEngine.Sequencer.AddPatternToPermanentPlay(patternInfo.RealPattern);
                mPlayingPatterns.Add(patternInfo);
            }
            else
            {
                // Without the full version the user is prompted and false is returned before any
                // state changes.
                if(!LicenseManager.IsFullVersion)
                {
                    LicenseManager.TellUserToBuyIfNoFullVersion();
                    return false;
                }
                // Reuses an existing RealPattern, otherwise loads the preset file, adds it to the
                // sequencer and registers it as a preview.
                Pattern realPattern = CreatePattern(patternInfo, false);
                // Clearing the selection first means the following assignment always changes it
                // from null, even if realPattern was already selected.
                mApplication.Core.ZSController.SelectedPattern = null;
                mApplication.Core.ZSController.SelectedPattern = realPattern;
                patternInfo.RealPattern = realPattern;
                mApplication.Core.SoundEngine.Sequencer.AddPatternToPermanentPlay(realPattern);
                mPlayingPatterns.Add(patternInfo);
            }
            // Every successful start refreshes the instrument area and the overview's in-song
            // states.
            SetPermanentPlayingStateForInstrumentArea();
            return true;
        }

        public bool IsPlayingSongPattern(Pattern pattern)
        {
            // An unknown pattern reports false here, whereas StopSongPattern throws for it.
            if (!mPatterns.ContainsKey(pattern))
                return false;
            PatternInfo info = mPatterns[pattern];
            if (!info.FromSong)
                throw new Exception("Pattern is not from the song. Can not stop it.");
            return IsPlaying(info);
        }

        public bool IsPlaying(PatternInfo patternInfo)
        {
            // Idled entries stay in mPlayingPatterns, so they count as playing here.
            return mPlayingPatterns.Contains(patternInfo);
        }

        public void StopSongPattern(Pattern pattern)
        {
            if (!mPatterns.ContainsKey(pattern))
                throw new Exception("Pattern do not exist in pattern group. Can not stop it.");
            PatternInfo info = mPatterns[pattern];
            if (!info.FromSong)
                throw new Exception("Pattern is not from the song. Can not stop it.");
            StopPattern(info);
        }

        public void StopPattern(PatternInfo patternInfo)
        {
            // By default a preset instance has its created pattern, tracks and mixer channels
            // removed, while a song pattern keeps them and only gets its colors reset.
            StopPattern(patternInfo, !patternInfo.FromSong);
        }

        /// <summary>
        /// Stops the permanent play of the pattern of the given patterninfo.
        /// </summary>
        /// <param name="patternInfo"></param>
        /// <param name="removeContents"></param>
        public void StopPattern(PatternInfo patternInfo, bool removeContents)
        {
            int index = mPlayingPatterns.IndexOf(patternInfo);//each patterninfo represents an instatiation of a pattern.
            if (index == -1)
                throw new DoNotExistException("PatternInfo");
            // IndexOf matches by equality, so the stored instance is used from here on rather than
            // the argument.
            patternInfo = mPlayingPatterns[index];
            if (patternInfo.RealPattern == null)
                throw new Exception("Can not stop pattern that is not playing a real pattern.");

            bool isPreset = !patternInfo.FromSong;
            // The pattern is captured before a preset entry's RealPattern is cleared below, so
            // teardown still has it while the next PlayPattern loads a fresh copy.
            Pattern pattern = patternInfo.RealPattern;//realpattern here. it can be not the real pattern on the patterninfo. caution
            if (!patternInfo.FromSong)
            {
                patternInfo.RealPattern = null;
            }
            if (IsPreviewPattern(pattern))
                RemovePreviewedPattern(pattern);
            // Removed from permanent play only if the sequencer still holds it.
            if (mApplication.Core.SoundEngine.Sequencer.PermanentPatternContains(pattern))
                mApplication.Core.SoundEngine.Sequencer.RemovePatternToPermanentPlay(pattern);
            // AskSafety stays off for the whole teardown and is restored before the entry is
            // dropped.
            mApplication.Core.ZSController.AskSafety = false;
            // Walks sequences from last to first so the indices stay valid if removing a track
            // also drops its sequence from the list.
            for (int i = pattern.Sequences.Count - 1; i >= 0; i--)
            {
                Sequence sequence = pattern.Sequences[i];
                Track track = sequence.ReferencedToTrack;
                // The master mixer channel is never removed or recolored; only the track of such a
                // sequence is handled.
                if (track.DspSynthesizer.MixerChannel != mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel)
                {
                    if (IsPreviewMixerChannel(track.DspSynthesizer.MixerChannel))
                        RemovePreviewedMixerChannel(track.DspSynthesizer.MixerChannel);
                    if(removeContents)
                        mApplication.Core.ZSController.RemoveMixerChannel(track.DspSynthesizer.MixerChannel, false);
                    else
                        mApplication.Core.ZSController.ChangeMixerChannelColor(track.DspSynthesizer.MixerChannel, new Color(MixerChannel.DefaultColor));
                }
                if (IsPreviewTrack(track))
                    RemovePreviewedTrack(track);
                if(removeContents)
                    mApplication.Core.ZSController.RemoveTrack(track);
                else
                    mApplication.Core.ZSController.ChangeTrackColor(track, new Color(Track.DefaultColor));
            }
            // With removeContents the pattern goes too; a kept preset pattern gets a random color
            // in place of the preview tint, and a kept song pattern is left as is. For example,
            // StopSongPattern passes false, so only track and channel colors are reset.
            if(removeContents)
                mApplication.Core.ZSController.RemovePattern(pattern, false);
            else if(isPreset)
                mApplication.Core.ZSController.ChangePatternColor(pattern, Color.Random());
            mApplication.Core.ZSController.AskSafety = true;
            mPlayingPatterns.Remove(patternInfo);
            // The playing list is updated before the refresh, so the refresh sees the new state.
            SetPermanentPlayingStateForInstrumentArea();
        }

        /// <summary>
        /// Mirrors the selected pattern's permanent state in the instrument roll: Playing sets
        /// quick record to Standby, while Stopped or Idle disables it and drops an active
        /// QuickRecord tool back to None. With no selection only the overview states are refreshed.
        /// </summary>
        internal void SetPermanentPlayingStateForInstrumentArea()
        {
            Pattern pattern = mApplication.Core.ZSController.SelectedPattern;
            if (pattern != null)
            {
                PermanentPatternStatus status = GetSongPatternState(pattern);
                mApplication.Core.ZSController.HostApplication.InstrumentRollInterface.OnPermanentPatternPlay(status);
                switch (status)
                {
                    case PermanentPatternStatus.Playing:
                        mApplication.Core.ZSController.HostApplication.InstrumentRollInterface.OnQuickRecordButtonStateChanged(QickRecordButtonState.Standby);
                        break;
                    case PermanentPatternStatus.Stopped:
                    case PermanentPatternStatus.Idle:
                    default:
                        mApplication.Core.ZSController.HostApplication.InstrumentRollInterface.OnQuickRecordButtonStateChanged(QickRecordButtonState.DisabledAndStandby);
                        if (mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool == TrackArea.ToolButton.QuickRecord)
                            mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = TrackArea.ToolButton.None;
                        break;
                }
            }
            mApplication.Core.PattarnOverviewManager.UpdateInSongPatternSates();
        }

        /// <summary>
        /// Dummy requests always parse the file again and overwrite DummyPattern, while real
        /// requests return an existing RealPattern, so each entry has at most one real instance. A
        /// null entry throws ArgumentNullException.
        /// </summary>
        public Pattern CreatePattern(PatternInfo patterinInfo, bool isDummy)
        {
            if (patterinInfo == null)
                throw new ArgumentNullException("patterinInfo");
            if (!isDummy)
            {
                if (patterinInfo.RealPattern != null)
                    return patterinInfo.RealPattern;
            }
            Pattern pattern = CreatePattern(patterinInfo.Path, isDummy);
            if (isDummy)
                patterinInfo.DummyPattern = pattern;
            else
                patterinInfo.RealPattern = pattern;
            return pattern;
        }

        private Pattern CreatePattern(string patternPath, bool isDummy)
        {
            if (patternPath == null)
                throw new ArgumentNullException("patternPath");
            // A missing file shows an error dialog and returns null instead of throwing; a file
            // whose root is not "PatternPreset" throws.
            if(!FileManager.PathExist(patternPath, false))
            {
                DialogManager.Show("Pattern preset file not found", "File not found", DialogIcon.Error);
                return null;
            }
            CustomNodeFile nodeFile = new CustomNodeFile(new SimpleC2());
            Pattern pattern;
            // The file is fully read and its stream closed before any of its contents are turned
            // into engine objects.
            using (Stream stream = FileManager.OpenFile(patternPath))
            {
                nodeFile.Load(stream);
            }
            if (!nodeFile.Name.Equals("PatternPreset"))
                throw new Exception("File is not a PatternPreset.");

            // Between BeginLoad and EndLoad the static import flag is set. A real load reads mixer
            // channels, then synthesizers, then the pattern, while a dummy reads only the pattern.
            BeginLoad();
                if (!isDummy)
                {
                    CustomNode mixerChannels = nodeFile.Get("MixerChannels");
                    LoadMixerChannel(mixerChannels);
                    CustomNode dspNode = nodeFile.Get("Synthesizers");
                    LoadSynthesizer(dspNode);
                }
                pattern = LoadPattern(nodeFile.Get("Patterns"), isDummy);
            EndLoad();
            // For a real load the pattern, each track and each mixer channel are recorded as
            // previews, their created events are raised, and they are tinted so StopPattern can
            // later find and undo them.
            if (!isDummy)
            {
                AddPreviewedPattern(pattern);
                foreach (Sequence sequence in pattern.Sequences)
                {
                    AddPreviewedTrack(sequence.ReferencedToTrack);
                    AddPreviewedMixerChannel(sequence.ReferencedToTrack.DspSynthesizer.MixerChannel);
                    mApplication.Core.ZSController.RaiseOnCreatedTrack(sequence.ReferencedToTrack);
                    mApplication.Core.ZSController.RaiseOnCreatedMixerChannel(sequence.ReferencedToTrack.DspSynthesizer.MixerChannel);
                    mApplication.Core.ZSController.ChangeTrackColor(sequence.ReferencedToTrack, PREVIEWED_COLOR);
                    mApplication.Core.ZSController.ChangeMixerChannelColor(sequence.ReferencedToTrack.DspSynthesizer.MixerChannel, PREVIEWED_COLOR);
                }
                mApplication.Core.ZSController.RaiseOnCreatedPattern(pattern);
                mApplication.Core.ZSController.ChangePatternColor(pattern, PREVIEWED_COLOR);
            }
            return pattern;
        }

        private void BeginLoad()
        {
            PrireNexImportFormat.DisableIDConfiguration = true;
        }

        private Pattern LoadPattern(CustomNode nodeFile, bool isDummy)
        {
            // Only the first child of the Patterns node is read as the pattern.
            CustomNode patternsNode = nodeFile.Nodes[0];
            ProblemHandler problemHandler = new ProblemHandler(mApplication.Core);
            Pattern pattern = PrireNexImportFormat.LoadPattern(patternsNode, mApplication.Core, mDspNotFound, problemHandler, isDummy);
            // Only real patterns are added to the sequencer; dummies exist just for display in the
            // overview.
            if (!isDummy)
                mApplication.Core.SoundEngine.Sequencer.AddPattern(pattern);
            return pattern;
        }

        private void LoadSynthesizer(CustomNode synthesizersNode)
        {
            FormatProgress progress = new FormatProgress();
            ProblemHandler problemHandler = new ProblemHandler(mApplication.Core);
            // Each call gets its own progress and problem handler, and the same mDspNotFound set
            // used by the pattern load.
            PrireNexImportFormat.LoadSynthesizer(mApplication.Core.CurrentSong, synthesizersNode, mApplication.Core, mDspNotFound, problemHandler, false /*EXPERIMENTAL: in pattern mixerchannelconfiguration*/, progress);
        }

        private void LoadMixerChannel(CustomNode mixerChannels)
        {
            FormatProgress progress = new FormatProgress();
            ProblemHandler problemHandler = new ProblemHandler(mApplication.Core);
            // One import call per child node, into the current song, sharing one progress and
            // problem handler.
            foreach (CustomNode mixerChannelNode in mixerChannels.Nodes)
            {
                PrireNexImportFormat.LoadMixerChannel(mApplication.Core.CurrentSong, mixerChannelNode, false, mApplication.Core, problemHandler, false, progress);
            }
        }

        /// <summary>
        /// Resets the static import flag and the per-load collections so the next load starts
        /// clean.
        /// </summary>
        private void EndLoad()
        {
            PrireNexImportFormat.DisableIDConfiguration = false;
            mDspNotFound.Clear();
            mProblems.Clear();
        }

        #region PatternTemporaryState
        //the following state manager are for the patterns previewed or temporaryly played.

        public bool IsPreviewTrack(Track track)
        {
            return mPreviewTracks.Contains(track);
        }

        public bool IsPreviewMixerChannel(MixerChannel mixerChannel)
        {
            return mPreviewMixerChannels.Contains(mixerChannel);
        }

        public bool IsPreviewPattern(Pattern pattern)
        {
            return mPreviewPatterns.Contains(pattern);
        }

        private void AddPreviewedTrack(Track track)
        {
            mPreviewTracks.Add(track);
        }

        private void AddPreviewedMixerChannel(MixerChannel mixerChannel)
        {
            mPreviewMixerChannels.Add(mixerChannel);
        }

        private void AddPreviewedPattern(Pattern pattern)
        {
            mPreviewPatterns.Add(pattern);
        }

        private void RemovePreviewedTrack(Track track)
        {
            mPreviewTracks.Remove(track);
        }

        private void RemovePreviewedMixerChannel(MixerChannel mixerChannel)
        {
            mPreviewMixerChannels.Remove(mixerChannel);
        }

        private void RemovePreviewedPattern(Pattern pattern)
        {
            mPreviewPatterns.Remove(pattern);
        }

        /// <summary>
        /// Reads and writes the sequencer's permanent-pattern timeline directly, with no checks on
        /// the value.
        /// </summary>
        public double PermanentPatternTimeline { get { return mApplication.Core.SoundEngine.Sequencer.PermanentPatternTimeline; } }

        public void SetPermanentPatternTimeline(double ppq)
        {
            mApplication.Core.SoundEngine.Sequencer.PermanentPatternTimeline = ppq;
        }

        #endregion
    }
}
