using System;
using System.Collections.Generic;
using System.IO;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using static SharpDepend.Utils.Math;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.Internal;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Utils;
using RaltaTo.Core.DspHost;
using SoundEngine3.DspPlugins.Meta;

namespace RaltaTo.Core.Album.ProjectFormats
{
    /// <summary>
    /// Importer for album and song files. It relies on inherited Context and Problems members for
    /// engine access and error reporting.
    /// </summary>
    public class PrireNexImportFormat : BaseImportFormat
    {

        /// <summary>
        /// Created on first read of Singleton. The constructor is public, so other instances can
        /// exist, and each one has its own mNotAvailableDsps set.
        /// </summary>
        static PrireNexImportFormat mSingleton;
        public static PrireNexImportFormat Singleton
        {
            get { return mSingleton == null ? (mSingleton = new PrireNexImportFormat()) : mSingleton; }
        }

         /// <summary>
        /// Gets or sets if DSPs info will be serached in the "remote" dir when original info can not be found.
        /// This mean that music trying to load a sample will be able to find it and play. But
        /// it is up to ZSE3 application to take care of directory information. Currently this will only have
        /// effects on Synthesizers and will not yield any effects to DSP Effects.
        /// </summary>
        internal bool RemotableDspInfoWhenDspInfoIsNull { get; set; }

        /// <summary>
        /// Event that fires when trying to create dsp on remote path.
        /// Delegate parameters: DSP name, DSP type.
        /// Delegate returns: null or DspPluginInfo that has been created.
        /// </summary>
        public static event Func<string, DspType, DspPluginInfo> OnCreateRemoteDspPluginInfo;
        /// <summary>
        /// Consulted only for synthesizers, and only when remote lookup is off and FindDspInfo
        /// found nothing. Effects never use it.
        /// </summary>
        public static event Func<string, DspType, DspPluginInfo> OnCreateDummyDspPluginInfo;

        /// <summary>
        /// Public backing field. Writing it directly skips the dictionary clearing that the
        /// property setter performs.
        /// </summary>
        public static bool mDisableIDConfiguration = false;
        /// <summary>
        /// Gets or set if song should be loaded with new ID's or
        /// ID's from the song should be used.
        /// </summary>
        public static bool DisableIDConfiguration
        {
            get { return mDisableIDConfiguration; }
            internal set
            {
                mDisableIDConfiguration = value;
                // The maps are filled with Dictionary.Add, which throws ArgumentException on a key
                // already present. For that reason they are emptied whenever mapping is switched
                // off.
                if (!value)
                {
                    _lastLoadedMixerChannelID.Clear();
                    _lastLoadedMixerChannelEffectsID.Clear();
                    _lastLoadedSynthesizersID.Clear();
                    _lastLoadedSynthesizersNames.Clear();
                }
            }
        }

        #region Loaded stuff container
        /// <summary>
        /// Maps a mixer channel ID from the file to the engine ID of the created channel.
        /// LoadMixerChannel fills it, and LoadSynthesizer reads it to connect each track.
        /// </summary>
        private static Dictionary<int, int> _lastLoadedMixerChannelID = new Dictionary<int, int>();
        /// <summary>
        /// Maps an effect DSP ID from the file to the engine ID of the created effect, filled by
        /// LoadMixerChannel.
        /// </summary>
        private static Dictionary<int, int> _lastLoadedMixerChannelEffectsID = new Dictionary<int, int>();
        /// <summary>
        /// Maps a synthesizer DSP ID from the file to the ID of the created instance. LoadPattern
        /// reads it when binding event parameters.
        /// </summary>
        private static Dictionary<int, int> _lastLoadedSynthesizersID = new Dictionary<int, int>();
        /// <summary>
        /// Maps a track name stored in the file to the name the created track actually carries.
        /// LoadPattern uses it to find the track for each sequence.
        /// </summary>
        private static Dictionary<string, string> _lastLoadedSynthesizersNames = new Dictionary<string, string>();
        #endregion

        #region IImportable Members
        public override string AlbumFormatName
        {
            get { return "PrireNex Project"; }
        }

        public override string[] AlbumFilenameType
        {
            get { return new string[] { ".zsalbum", ".zssln" }; }
        }

        public override string SongFormatName
        {
            get { return "PrireNex Song"; }
        }

        public override string[] SongFilenameType
        {
            get { return new string[] { ".zssong" }; }
        }

        /// <summary>
        /// Count of finished load steps. OpenSong resets it to 0 and increments it before each call
        /// to CalcLoadingProgress.
        /// </summary>
        double m_loadingProgress = 0;
        public override Version FormatVersion { get { return mVersion; } }
        Version mVersion = new Version(1, 0, 0, 0);

        /// <summary>
        /// A file is one of the project's when it reads as a node file.
        /// </summary>
        public override bool FileSupported(Stream stream)
        {
            try
            {
                // Any exception from parsing, whatever its type, counts as unsupported. The parsed
                // tree is discarded either way.
                new CustomNodeFile(new SimpleC2()).Load(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Holds the engine IDs of synthesizers built from fallback plugin info. LoadSynthesizer
        /// adds to it, LoadPattern checks it, and OpenSong clears it once a song is done.
        /// </summary>
        HashSet<int> mNotAvailableDsps;
        public PrireNexImportFormat()
        {
            mNotAvailableDsps = new HashSet<int>();
        }

        #endregion

        #region Open Functions

        /// <summary>
        /// Each child named "File" under "Files" carries a FilePath and a FileType. A Folder or
        /// Unknown entry throws NotSupportedException, leaving the entries before it already
        /// applied to the album.
        /// </summary>
        public override void OpenAlbum(string path, AlbumSolutionFile album, FormatProgress progress)
        {
            progress.SetLoadingState(LoadingState.Loading, "Open album file.");
            CustomNodeFile music = new CustomNodeFile(new SimpleC2());
            using (Stream file = Context.FileSystem.OpenFile(path))
                music.Load(file);

            CustomNode filesNode = music.Get("Files");
            Song song = null;
            foreach (CustomNode fileNode in filesNode.Nodes)
            {
                if (fileNode.Name == "File")
                {
                    string filePath = fileNode.GetPropertyValue("FilePath");
                    string fileType = fileNode.GetPropertyValue("FileType");
                    // ignoreCase is false, so "song" does not match Song. A name outside the enum
                    // makes Enum.Parse throw ArgumentException.
                    SolutionFileType fileTypeEnum = (SolutionFileType)Enum.Parse(typeof(SolutionFileType), fileType, false);
                    switch (fileTypeEnum)
                    {
                        case SolutionFileType.AlbumSolution:
                            break;
                        case SolutionFileType.Folder:
                            throw new NotSupportedException();
                        case SolutionFileType.Song:
                            // The extension is cut at the last dot, so "Songs/Intro.zssong"
                            // becomes "Songs/Intro". A path with no dot makes Substring(0, -1)
                            // throw ArgumentOutOfRangeException.
                            string fileName = filePath.Substring(0, filePath.LastIndexOf('.'));
                            Song s = new Song(album, fileName);
                            if (song == null) song = s;
                            break;
                        case SolutionFileType.AudioSample:
                            album.AddAudioSample(filePath);
                            break;
                        case SolutionFileType.Unknown:
                            throw new NotSupportedException();
                        default:
                            throw new NotSupportedException();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the song and its path, then delegates to the stream overload. Any exception is
        /// caught and recorded as a problem instead of propagating. Whatever was created in the
        /// engine before the failure stays there.
        /// </summary>
        public override void OpenSong(Song song, FormatProgress progress)
        {
            if (song == null)
                throw new ArgumentNullException("song");

            if (song.FromAlbumFilePath == null)
                throw new ArgumentNullException("FromAlbumFilePath");

            // Used only for the progress message.
            string songName = StringUtils.GetFilenameOrFolderNameFromFullPath(song.FromAlbumFilePath);
            progress.SetLoadingState(LoadingState.Loading, string.Format("Open song {0}.", songName));
            try
            {
                using (Stream stream = Context.FileSystem.OpenFile(song.FromAlbumFilePath))
                    OpenSong(stream, song, song.FromAlbumFilePath);
            }
            catch (Exception ex)
            {
                Problems.AddProblem("Error while loading song: " + ex.Message + "\nWill load empty song.");
            }
        }
        #endregion

        /// <summary>
        /// Reads only the metadata of a song file. The song is attached to a throwaway album named
        /// "TEMP" whose SolutionPath is the file, and the node file's Name becomes the song name.
        /// </summary>
        internal Song LoadSongMetaData(string filePath)
        {
            Stream stream = Context.FileSystem.OpenFile(filePath);
            CustomNodeFile music = new CustomNodeFile(new SimpleC2());
            music.Load(stream);

            Song song = new Song(new AlbumSolutionFile("TEMP", Context) { SolutionPath = filePath }, music.Name);
            LoadMetaData(music, song);

            return song;
        }

        /// <summary>
        /// The whole stream is parsed before the null check, so a null song still costs a full
        /// read. The section calls below must keep their order, since each resolves names or IDs
        /// created by the ones before it.
        /// </summary>
        internal void OpenSong(Stream stream, Song song, string filePath)
        {
            CustomNodeFile music = new CustomNodeFile(new SimpleC2());
            music.Load(stream);

            if (song == null)
                throw new ArgumentNullException("song");

            song.FilePath = filePath;
            int itemsInLoadingSequence = 7;
            m_loadingProgress = 0;

            LoadMetaData(music, song);
            CustomNode globalNode = LoadGlobals(music, song);
            CalcLoadingProgress(++m_loadingProgress, itemsInLoadingSequence);

            // Mixers must exist first. LoadSynthesizer looks up each track's channel by ID and, in
            // mapped mode, reads _lastLoadedMixerChannelID, which only this step fills.
            LoadAllMixers(music, song, null);
            CalcLoadingProgress(++m_loadingProgress, itemsInLoadingSequence);

            // Synthesizers come before patterns. LoadPattern resolves track names, DSP IDs and
            // mNotAvailableDsps entries that this step produces.
            LoadAllSynthesizers(music, song);
            CalcLoadingProgress(++m_loadingProgress, itemsInLoadingSequence);

            LoadAllPatterns(music, song, null);
            CalcLoadingProgress(++m_loadingProgress, itemsInLoadingSequence);

            // References come last because each one finds its pattern by name.
            LoadAllReferences(music, song);
            CalcLoadingProgress(++m_loadingProgress, itemsInLoadingSequence);

            // The set describes only this song. Clearing it keeps the next load from skipping
            // parameters of DSPs whose IDs happen to repeat.
            mNotAvailableDsps.Clear();
            // App state is restored only from a Globals node. Without one, the call is skipped
            // entirely.
            if (globalNode != null)
                Context.RestoreAppStates(globalNode);
        }

        private CustomNode LoadGlobals(CustomNode music, Song song, FormatProgress progress = null)
        {
            if (progress != null)
                progress.SetLoadingState(LoadingState.Loading, "Loading global stuff.");

            CustomNode globalsNode = music.Get("Globals");
            if (globalsNode != null)
            {
                // Defaults apply per missing property inside Globals. When the Globals node itself
                // is absent, the sequencer keeps its current timing untouched.
                Context.SoundEngine.Sequencer.Time.Tempo = globalsNode.GetPropertyValue<double>("BPM", 130.0);
                Context.SoundEngine.Sequencer.Time.BarStartPosition = globalsNode.GetPropertyValue<double>("BarStartPosition", 0.0);
                Context.SoundEngine.Sequencer.Time.CycleStartPosition = globalsNode.GetPropertyValue<double>("CycleStartPosition", 0.0);
                // The default cycle is four beats long. With a PpqResolution of 960 it ends at
                // tick 3840.
                Context.SoundEngine.Sequencer.Time.CycleEndPosition = globalsNode.GetPropertyValue<double>("CycleEndPosition", Context.SoundEngine.Sequencer.Time.PpqResolution * 4.0);
                Context.SoundEngine.Sequencer.Time.PpqPosition = globalsNode.GetPropertyValue<double>("PpqPosition", 0.0);
                Context.SoundEngine.Sequencer.Time.TimeSignatureDenominator = globalsNode.GetPropertyValue<int>("TimeSignatureDenominator", 4);
                Context.SoundEngine.Sequencer.Time.TimeSignatureNumerator = globalsNode.GetPropertyValue<int>("TimeSignatureNumerator", 4);
                Context.SoundEngine.Sequencer.Time.GlobalPitch = globalsNode.GetPropertyValue<double>("GlobalPitch", 0.0);
            }

            // May be null. OpenSong passes a non-null node on to RestoreAppStates.
            return globalsNode;
        }

        private void LoadMetaData(CustomNodeFile music, Song song)
        {
            CustomNode metaDataNode = music.Get("MetaData");
            // Without a MetaData node, Genre, Author and Description keep the values the song
            // already had.
            if (metaDataNode != null)
            {
                song.Genre = metaDataNode.GetPropertyValue("Genre");
                song.Author = metaDataNode.GetPropertyValue("Author");
                song.Description = metaDataNode.GetPropertyValue("Description");
            }
        }

        private void LoadAllReferences(CustomNode music, Song song, FormatProgress progress = null)
        {
            if (progress != null)
                progress.SetLoadingState(LoadingState.Loading, "Loading references.");

            CustomNode referencesNode = music.Get("References");
            if (referencesNode != null)
            {
                foreach (CustomNode refNode in referencesNode.Nodes)
                {
                    string patName = refNode.GetPropertyValue("ReferencedToPattern.PatternName");
                    Pattern pattern = Context.SoundEngine.Sequencer.GetPattern(patName);
                    if (pattern == null)
                    {
                        // A placeholder keeps the reference usable. For a missing "Drums", the
                        // pattern "Drums (not found)" is created, so the original name still fails
                        // to resolve later.
                        pattern = Context.SoundEngine.Sequencer.CreatePattern(patName + " (not found)");
                        Problems.AddProblem("Pattern '" + patName + "' not found if song file and empty one was crated.");
                    }

                    double start = refNode.GetPropertyValue<double>("Start");
                    double length = refNode.GetPropertyValue<double>("Length");
                    double graphicLength = refNode.GetPropertyValue<double>("GraphicLength");
                    // Missing FixLength means false, so Length from the file is used as is.
                    bool fixLength = refNode.GetPropertyValue<bool>("FixLength",false);
                    short index = refNode.GetPropertyValue<short>("TrackStationIndex");

                    Reference refer = Context.SoundEngine.Sequencer.CreateReference(pattern);
                    // The reference is registered with the sequencer before its position and
                    // length are written.
                    Context.SoundEngine.Sequencer.AddReference(pattern, refer);

                    refer.Start = start;
                    refer.Length = length;
                    refer.TrackStationIndex = index;
                    // With FixLength set, AutoJustifyLength is turned off first, and then Length
                    // is overwritten with GraphicLength. For example, Length 960, GraphicLength
                    // 1920 and FixLength true leave the reference at 1920.
                    if (fixLength)
                    {
                        refer.AutoJustifyLength = false;
                        refer.Length = graphicLength;
                    }
                }
            }
        }

        private void LoadAllPatterns(CustomNode music, Song song, FormatProgress progress = null)
        {
            if (progress != null)
                progress.SetLoadingState(LoadingState.Loading, "Loading patterns.");

            CustomNode patternsNode = music.Get("Patterns");
            if (patternsNode != null)
            {
                foreach (CustomNode patNode in patternsNode.Nodes)
                    LoadPattern(patNode, Context, mNotAvailableDsps, Problems);
            }
        }

        /// <summary>
        /// Creates one pattern with its events and note sequences. With isDummy set, the pattern is
        /// created as a dummy, sequences bind to BaseDspPluginInstance.Dummy, and no event
        /// parameters, track name mapping or visualization are applied. This method is public and
        /// static so that callers can pass their own context, not-found set and problem handler.
        /// </summary>
        public static Pattern LoadPattern(CustomNode nodePattern, RaltaToContext Context, HashSet<int> dspNotFound, ProblemHandler problems, bool isDummy = false)
        {
            string patternName = nodePattern.GetPropertyValue("PatternName");
            string patColor = nodePattern.GetPropertyValue("Color");

            Pattern pattern = Context.SoundEngine.Sequencer.CreatePattern(patternName, isDummy);
            // Color is stored as text and parsed to an int.
            pattern.Color = Parse.Int(patColor);

            //Events
            {
                CustomNode eventsNode = nodePattern.Get("Events");
                if (eventsNode != null)
                    foreach (CustomNode evNode in eventsNode.Nodes)
                    {
                        Event e = Context.SoundEngine.Sequencer.CreateEvent();
                        // The event joins the pattern before its points and parameters are added.
                        pattern.AddEvent(e);

                        // Unlike Events, the Array, Parameters, Sequences and Notes children are
                        // dereferenced without a null check, so a missing one throws. Each Array
                        // property holds a position in its name and a volume in its value, so
                        // "480" = "0.5" becomes a point at 480 with volume 0.5.
                        CustomNode pointArrayNode = evNode.Get("Array");
                        foreach (Property prop in pointArrayNode.Properties)
                        {
                            double pos = Parse.Double(prop.Name);
                            double vol = Parse.Double(prop.Value);

                            e.AddPoint(new EventPoint(pos, vol));
                        }

                        CustomNode paramsNode = evNode.Get("Parameters");
                        foreach (CustomNode paramNode in paramsNode.Nodes)
                        {
                            int dspID;
                            dspID = dspID = paramNode.GetPropertyValue<int>("DSP");
                            // ParameterIndex is matched against ParameterProperties.ID, not
                            // against a position in the parameter list.
                            int paramID = int.Parse(paramNode.GetPropertyValue("ParameterIndex"));

                            // In mapped mode, a file DSP 12 that was created as engine DSP 57 is
                            // looked up as 57. An ID missing from the synthesizer map throws
                            // KeyNotFoundException.
                            if (DisableIDConfiguration)
                                dspID = _lastLoadedSynthesizersID[dspID];

                            if (!dspNotFound.Contains(dspID) && isDummy == false)
                            {
                                ParameterizedAudioInstance dsp = Context.SoundEngine.GetParameterizedAudioInstance(dspID);

                                bool parameterAdded = false;
                                // A linear scan in which the first parameter with a matching ID
                                // wins.
                                foreach (ParameterProperties paramProp in dsp.Parameters)
                                    if (paramProp.ID == paramID)
                                    {
                                        e.AddParameter(paramProp);
                                        parameterAdded = true;
                                        break;
                                    }

                                // A missing parameter is reported and the event is kept without
                                // it.
                                if (parameterAdded == false)
                                    problems.AddProblem("Event tried to use parameter id '" + paramID + "' " +
                                                    "for '" + dsp.ToString() + "' that did not exist.");
                            }
                        }
                    }
            }

            //Sequences
            {
                CustomNode sequencesNode = nodePattern.Get("Sequences");
                foreach (CustomNode seqNode in sequencesNode.Nodes)
                {
                    string trackName = seqNode.GetPropertyValue("ReferencedToTrack.TrackName");
                    // In mapped mode, the file's track name is replaced by the created track's
                    // name. A name that is not in the map throws KeyNotFoundException.
                    if (DisableIDConfiguration && isDummy == false)
                        trackName = _lastLoadedSynthesizersNames[trackName];

                    Track track = Context.SoundEngine.Sequencer.GetTrack(trackName);
                    if (isDummy)
                        track = BaseDspPluginInstance.Dummy;
                    Sequence sequence = Context.SoundEngine.Sequencer.CreateSequence(track, pattern);

                    CustomNode notesNode = seqNode.Get("Notes");
                    foreach (CustomNode noteNode in notesNode.Nodes)
                    {
                        double tickLength = noteNode.GetPropertyValue<double>("TickLength");
                        double tickStart = noteNode.GetPropertyValue<double>("TickStart");

                        // The byte and sbyte reads bound the values: NoteKey and Velocity fall in
                        // 0 to 255, and Pan in -128 to 127.
                        byte noteKey = noteNode.GetPropertyValue<byte>("NoteKey");
                        byte velocity = noteNode.GetPropertyValue<byte>("Velocity");
                        sbyte pan = noteNode.GetPropertyValue<sbyte>("Pan");

                        Note note = Context.SoundEngine.Sequencer.CreateNote();
                        sequence.AddNote(note);

                        // The note's properties are written while EnableEvents is false.
                        // Afterwards it is set to true, regardless of its value when CreateNote
                        // returned it.
                        note.EnableEvents = false;
                        note.NoteKey = noteKey;
                        note.Pan = pan;
                        note.Length = tickLength;
                        note.Start = tickStart;
                        note.Velocity = velocity;
                        note.EnableEvents = true;
                    }

                    if (isDummy == false)
                    {
                        // Only sequences on real tracks are linked to the synthesizer's audio
                        // notifier. Dummy sequences have no synthesizer to ask.
                        AudioNotifier notifier = track.DspSynthesizer.GetAudioNotifier();
                        if (notifier != null)
                            sequence.SetAudioToVisualization(notifier);
                    }
                }
            }

            return pattern;
        }

        private void LoadAllSynthesizers(CustomNode music, Song song, FormatProgress progress = null)
        {
            if (progress != null)
                progress.SetLoadingState(LoadingState.Loading, "Loading synthesizers.");

            CustomNode tracksNode = music.Get("Tracks");
            if (tracksNode != null)
                LoadSynthesizer(song, tracksNode, Context, mNotAvailableDsps, Problems, RemotableDspInfoWhenDspInfoIsNull, progress);
        }

        /// <summary>
        /// For each track node, this resolves the synthesizer's plugin info by name, creates the
        /// instance and the track, and either forces the file's IDs or records a mapping. It then
        /// loads the DSP data or marks the DSP as not found, connects the track to its mixer
        /// channel, and moves the DSP's errors into the problem list. The method is static so that
        /// other loaders can reuse it with their own state.
        /// </summary>
        internal static void LoadSynthesizer(Song song, CustomNode nodeTracks, RaltaToContext Context, HashSet<int> dspNotFound, ProblemHandler problems, bool remotableDspInfoWhenDspInfoIsNull, FormatProgress progress)
        {
            foreach (CustomNode trackNode in nodeTracks.Nodes)
            {
                CustomNode synthNode = trackNode.Get("Synthesizer");

                int trackID = trackNode.GetPropertyValue<int>("TrackID");
                int dspID = synthNode.GetPropertyValue<int>("DspID");
                string dspName = synthNode.GetPropertyValue("DspName");
                string trackName = synthNode.GetPropertyValue("TrackName");

                int trackColor = 0;
                // When Color is missing, the given default is used.
                trackColor = synthNode.GetPropertyValue<int>("Color", unchecked((int)0xffff0000));

                DspPluginInfo DspSynthesizerInfo = Context.SoundEngine.DspPluginManager.FindDspInfo(dspName, DspType.Synthesizer);
                // The fallback chain runs as follows. If remote lookup is on, only the remote
                // handler is asked; otherwise only the dummy handler is asked. Both return null
                // when no handler is subscribed, so with remote lookup on and a null remote
                // result, the dummy handler is never tried.
                if (remotableDspInfoWhenDspInfoIsNull == true 
                    && DspSynthesizerInfo == null)
                        DspSynthesizerInfo = CreateRemoteDspPluginInfo(Context.SoundEngine, dspName, DspType.Synthesizer);
                else if (DspSynthesizerInfo == null)
                        DspSynthesizerInfo = CreateDummyDspPluginInfo(Context.SoundEngine, dspName, DspType.Synthesizer);

                bool hadInfo = true;
                if (DspSynthesizerInfo == null)
                {
                    hadInfo = false;
                    problems.AddProblem("Could not find dsp '" + dspName + "'");
                    DspSynthesizerInfo = Context.SoundEngine.DspPluginManager.AvailableDspSynthesizers[0]; //first dsp found
                }

                BaseDspPluginInstance dsp = Context.SoundEngine.DspPluginManager.CreateDspInstance(DspSynthesizerInfo);
                Track track = Context.SoundEngine.Sequencer.CreateTrack(trackName);
                track.DspSynthesizer = dsp;

                // Dictionary.Add throws if two tracks in the file share a name while mapping is
                // on.
                if (DisableIDConfiguration)
                    _lastLoadedSynthesizersNames.Add(trackName, track.Name);

                track.Color = trackColor;

                // Without mapping, the instance and the track take the IDs stored in the file.
                // That lets events and other lookups by ID resolve directly.
                if (DisableIDConfiguration == false)
                {
                    Context.SoundEngine.DspPluginManager.ConfigId(track.DspSynthesizer, dspID);
                    Context.SoundEngine.Sequencer.ConfigID(track, trackID);
                }
                else
                    _lastLoadedSynthesizersID.Add(dspID, track.DspSynthesizer.ID);

                // The recorded key is the synthesizer's DSP ID, and pattern events later check
                // their DSP ID against this set.
                if (hadInfo == false)
                    dspNotFound.Add(track.DspSynthesizer.ID);
                else
                    LoadDspDataAndParameters(song, track.DspSynthesizer, synthNode, Context, problems, progress);

                //connect mixer
                int mixerInputID = trackNode.GetPropertyValue<int>("MixerChannelID");
                // The channel must already have been loaded by LoadAllMixers. In mapped mode, an
                // unknown ID throws KeyNotFoundException.
                if (DisableIDConfiguration)
                    mixerInputID = _lastLoadedMixerChannelID[mixerInputID];

                // The cast throws InvalidCastException if the ID belongs to an instance that is
                // not a MixerChannel.
                MixerChannel mIn = (MixerChannel)Context.SoundEngine.GetParameterizedAudioInstance(mixerInputID);
                track.DspSynthesizer.MixerChannel = mIn;

                // Runs after data loading and mixer connection, so errors from both stages are
                // collected.
                HandleErrors(problems, track.DspSynthesizer);
            }
        }
        
        private static void HandleErrors(ProblemHandler problems, BaseDspPluginInstance dsp)
        {
            // Errors are copied into the problem list and then cleared on the DSP, so a later call
            // does not report them twice.
            if(dsp.HasErrors)
            {
                problems.AddProblemRange(dsp.Errors);
                dsp.ClearErros();
            }
        }

        private void LoadAllMixers(CustomNode music, Song song, FormatProgress progress = null)
        {
            if (progress != null)
                progress.SetLoadingState(LoadingState.Loading, "Loading mixer channels.");

            // When Mixers exists, both MainMixer and AdditionalMixers are dereferenced without a
            // null check.
            CustomNode mixersNode = music.Get("Mixers");

            if (mixersNode != null)
            {
                CustomNode mMixerChl = mixersNode.Get("MainMixer");
                // Only the first child of MainMixer is loaded, and it is applied to the engine's
                // existing master channel.
                LoadMixerChannel(song, mMixerChl.Nodes[0], true, Context, Problems, RemotableDspInfoWhenDspInfoIsNull, progress);

                CustomNode additionalMixers = mixersNode.Get("AdditionalMixers");
                foreach (CustomNode mixerChannel in additionalMixers.Nodes)
                {
                    LoadMixerChannel(song, mixerChannel, false, Context, Problems, RemotableDspInfoWhenDspInfoIsNull, progress);
                }
            }
        }

        /// <summary>
        /// The node must be named "Mixer", otherwise an exception is thrown. The master channel is
        /// reused rather than created, and its ID is reconfigured or mapped just like any
        /// additional channel.
        /// </summary>
        public static void LoadMixerChannel(Song song, CustomNode nodeMixer, bool masterMixer, RaltaToContext Context, ProblemHandler problems, bool remotableDspInfoWhenDspInfoIsNull, FormatProgress progress)
        {
            if (nodeMixer.Name.Equals("Mixer"))
            {
                MixerChannel mixer = null;

                int Id = nodeMixer.GetPropertyValue<int>("ID");
                string uniqueName = nodeMixer.GetPropertyValue("UniqueName");
                if (masterMixer)
                {
                    mixer = Context.SoundEngine.Mixerboard.MasterMixerChannel;
                }
                else
                {
                    mixer = Context.SoundEngine.Mixerboard.CreateMixerChannel(uniqueName);
                }

                // The channel gets the file's ID, or, in mapped mode, the file ID is recorded
                // against the engine's ID. Dictionary.Add throws on a repeated file ID.
                if (DisableIDConfiguration == false)
                    Context.SoundEngine.DspPluginManager.ConfigId(mixer, Id);
                else
                    _lastLoadedMixerChannelID.Add(Id, mixer.ID);

                // Missing values fall back to volume 1.0, pan 0.0, FX enabled and active.
                mixer.Volyme = nodeMixer.GetPropertyValue<double>("Volyme", 1.0);
                mixer.Pan = nodeMixer.GetPropertyValue<double>("Pan", 0.0);
                mixer.FXEnable = nodeMixer.GetPropertyValue<bool>("FXEnable", true);
                mixer.Active = nodeMixer.GetPropertyValue<bool>("Active", true);

                // Each property value is an input name. An unknown name gets a dummy input so the
                // name is kept. Every assignment replaces AudioInputConnect, so with several
                // properties the last one wins.
                CustomNode inputsNode = nodeMixer.Get("Inputs");
                if (inputsNode != null)
                    foreach (Property prop in inputsNode.Properties)
                    {
                        string inName = prop.Value;
                        AudioInput input = Context.SoundEngine.AudioManager.GetAudioInputByName(inName);
                        if (input == null)
                            input = Context.SoundEngine.AudioManager.CreateDummyAudioInput(inName);

                        mixer.AudioInputConnect = input;
                    }

                CustomNode effectsNode = nodeMixer.Get("Effects");
                if (effectsNode != null)
                    foreach (CustomNode dspNode in effectsNode.Nodes)
                    {
                        int dspID = dspNode.GetPropertyValue<int>("DspID");
                        string dspName = dspNode.GetPropertyValue("DspName");

                        // Effects have no dummy fallback. An effect whose info cannot be found is
                        // reported and left out of the channel.
                        DspPluginInfo DspEffectInfo = Context.SoundEngine.DspPluginManager.FindDspInfo(dspName, DspType.Effect);
                        if (remotableDspInfoWhenDspInfoIsNull == true 
                            && DspEffectInfo == null)
                                DspEffectInfo = CreateRemoteDspPluginInfo(Context.SoundEngine, dspName, DspType.Effect);
                        if (DspEffectInfo == null)
                        {
                            problems.AddProblem(string.Format("Could not found DSP '{0}'", dspName));
                            continue;
                        }
                        BaseDspPluginInstance dsp = Context.SoundEngine.DspPluginManager.CreateDspInstance(DspEffectInfo);


                        // The ID is fixed or mapped before the data load, and the effect is added
                        // to the channel only after its data and parameters are in place.
                        if (DisableIDConfiguration == false)
                            Context.SoundEngine.DspPluginManager.ConfigId(dsp, dspID);
                        else
                            _lastLoadedMixerChannelEffectsID.Add(dspID, dsp.ID);

                        LoadDspDataAndParameters(song, dsp, dspNode, Context, problems, progress);
                        mixer.AddEffect(dsp);
                    }
            }
            else
                throw new Exception("Coul'd not load mixer.");
        }

        /// <summary>
        /// Loads a DSP's stored state. A "Data" node of key/value pairs is used when present;
        /// otherwise an "EData" node is handed to the DSP. After that, "Parameters" are applied by
        /// position and "EDataUI" restores the UI state. RaiseParametersLoaded is called at the
        /// end, even when none of these nodes exist.
        /// </summary>
        public static void LoadDspDataAndParameters(Song song, BaseDspPluginInstance dsp, CustomNode fromNode, RaltaToContext Context, ProblemHandler problems, FormatProgress progress)
        {
            //Load data to dsp
            {
                CustomNode dataNode = fromNode.Get("Data");
                if (dataNode != null)
                {
                    if (dataNode != null)
                    {
                        // BeginLoadData and EndLoadData bracket every SetData call made for this
                        // node.
                        dsp.BeginLoadData();
                        foreach (Property prop in dataNode.Properties)
                        {
                            // Each property name is an integer key parsed from text, so "-1234" =
                            // "abc" calls SetData(-1234, "abc").
                            int hash = Parse.Int(prop.Name);
                            string val = prop.Value;
                            dsp.SetData(hash, val);
                        }
                        dsp.EndLoadData();
                    }
                }
                else
                {
                    // EData is read only when there is no Data node.
                    CustomNode edataNode = fromNode.Get("EData");
                    if (edataNode != null)
                    {
                        dsp.BeginLoadData();
                        dsp.LoadData(edataNode);
                        dsp.EndLoadData();
                    }
                }
            }

            //Load parameters
            {
                CustomNode parametersNode = fromNode.Get("Parameters");
                if (parametersNode != null)
                {
                    for (int i = 0; i < parametersNode.Properties.Count; i++)
                    {
                        var prop = parametersNode.Properties[i];
                        // For a dummy DSP, each stored value becomes a fixed parameter whose ID is
                        // its index and whose minimum, maximum and value all equal the stored
                        // value. Index 3 with value 0.25, for example, gives the label "Dummy
                        // index: 3" with a range of 0.25 to 0.25.
                        if (dsp is IDummyDsp)
                        {
                            var v = (IDummyDsp)dsp;
                            RemoteParameter par = new RemoteParameter((ParameterizedAudioInstance)v);
                            ((IUniqueIdentity)par).SetId(i);
                            float value = prop.GetValue<float>();
                            par.MinValue = value;
                            par.MaxValue = value;
                            par.RawValue = value;
                            par.Label = string.Format("Dummy index: {0}", i);
                            v.AddDummyParameter(par);
                        }


                        // A stored value beyond the DSP's parameter list is reported and skipped.
                        // With 10 values and 8 parameters, indices 8 and 9 are reported.
                        if (i >= dsp.Parameters.Count)
                        {
                            problems.AddProblem(string.Format("Parameter value at index {0} of {1} was out of range for '{2}'", i, dsp.Parameters.Count, dsp.Name));
                            continue;
                        }

                        var parameter = dsp.Parameters[i];

                        // The Flags value must equal ContentFileType exactly for this branch to
                        // run. Here the value is a file path, and "NULL" means no file.
                        if (parameter.Flags == ParameterPropertiesFlags.ContentFileType)
                        {
                            string value = prop.GetValue<string>();
                            if (!value.Equals("NULL"))
                            {
                                if (progress != null)
                                    progress.SetLoadingState(LoadingState.Loading, string.Format("Load content '{0}'.", value));

                                // The file is first looked up in the song's root album. If it is
                                // absent, it is added there as an audio sample and then assigned
                                // as the parameter's object value.
                                ContentFile file = (ContentFile)song.RootAlbum.GetFile(value, true);
                                if (file == null)
                                    file = song.RootAlbum.AddAudioSample(value);

                                parameter.RawObjectValue = file;
                            }
                            continue;
                        }


                        // Every other parameter is read as a double and written as its raw value.
                        parameter.RawValue = prop.GetValue<double>();
                    }
                }
            }


            //fill out UI
            {
                CustomNode UIParentNode = fromNode.Get("EDataUI");
                if (UIParentNode != null)
                {
                    dsp.LoadDataUI(UIParentNode);
                }
            }


            // Raised once, after the data, parameters and UI state have been applied.
            dsp.RaiseParametersLoaded();
        }

        private void CalcLoadingProgress(double step, double maxSteps)
        {
        }

        /// <summary>
        /// Returns whatever the subscribed handler returns, or null when there is none. With
        /// several handlers subscribed, the multicast call returns the last handler's result.
        /// </summary>
        internal static DspPluginInfo CreateRemoteDspPluginInfo(SoundEngine3.SoundEngine soundEngine, string dspName, DspType dspType)
        {
            if(OnCreateRemoteDspPluginInfo != null)
                return OnCreateRemoteDspPluginInfo(dspName, dspType);

            return null;
        }

        /// <summary>
        /// Same contract as CreateRemoteDspPluginInfo, but for the dummy event.
        /// </summary>
        internal static DspPluginInfo CreateDummyDspPluginInfo(SoundEngine3.SoundEngine soundEngine, string dspName, DspType dspType)
        {
            if(OnCreateDummyDspPluginInfo != null)
                return OnCreateDummyDspPluginInfo(dspName, dspType);

            return null;
        }
    }
}
