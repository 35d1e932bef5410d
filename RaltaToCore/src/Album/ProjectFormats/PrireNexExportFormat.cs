/*
 * Writes an album solution and its songs as node trees. SaveAlbum copies song files and audio
 * samples into a folder beside the album file, then writes the album tree with one entry per path.
 * SaveSong serialises a song into a memory stream first and creates the target file only after
 * that succeeds. Apart from the metadata and the song's name, the song tree comes from the
 * context's sound engine state, in a fixed order: metadata, mixers, tracks, patterns, references,
 * globals. The public static helpers each write one pattern, track, mixer channel or DSP under any
 * given parent node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Utils;

namespace RaltaTo.Core.Album.ProjectFormats
{
    public class PrireNexExportFormat : BaseExportFormat
    {
        /// <summary>
        /// Counts finished stages during a non-empty SaveSong; it is reset to zero at the start of
        /// each one and incremented after each stage.
        /// </summary>
        double m_loadingProgress;
        /// <summary>
        /// Device that SaveAlbum reads song and sample sources from. The first save takes the
        /// previous device, and each completed save sets it to the current device, so the next save
        /// reads from where the album was last written.
        /// </summary>
        FileSystemPluginBase LastFilesystemDevice;

        public override string AlbumFormatName
        {
            get { return "Caltenex Studio Project"; }
        }

        public override string[] AlbumFilenameType
        {
            // Two album extensions are accepted for the same format.
            get { return new[] { ".zsalbum", ".zssln" }; }
        }

        public override string SongFormatName
        {
            get { return "Caltenex Studio Song"; }
        }

        public override string[] SongFilenameType
        {
            get { return new[] { ".zssong" }; }
        }

        public override Version FormatVersion
        {
            // Written as the FormatVersion property on the album root node.
            get { return new Version(1,0,0,0); }
        }

        /// <summary>
        /// Builds the album tree in memory while copying content, and writes the album file last.
        /// SolutionPath and Filename are changed before that write, so they already name the new
        /// path if creating the file throws.
        /// </summary>
        protected override void SaveAlbum(AlbumSolutionFile album, string newAlbumFilePath, FormatProgress progress)
        {
            if (LastFilesystemDevice == null)
            {
                LastFilesystemDevice = Context.FileSystem.PreviousDevice;
            }

            var filename = StringUtils.GetFilenameFromFullPath(newAlbumFilePath);
            // Root of the album tree; its "Files" child gets one "File" entry for every album
            // path.
            var musics = new CustomNodeFile(new SimpleC2());
            musics.Name = AlbumFormatName;
            musics.AddProperty(new Property("SolutionName", StringUtils.GetFilenameFromFullPath(newAlbumFilePath)));
            musics.AddProperty(new Property("FormatVersion", FormatVersion));

            var files = new CustomNode(musics);
            files.Name = "Files";

            // Content goes into a folder named after the album file, beside it. For example
            // "/music/my.zsalbum" gives "/music/my/".
            var sfs = StringUtils.GetPathFromFullPath(newAlbumFilePath) + "/" + filename + "/";

            // The folder is created only when missing, so saving again to the same path reuses the
            // existing content.
            if (!Context.FileSystem.PathExist(sfs, true))
            {
                Context.FileSystem.CreateFolder(sfs);
            }            

            foreach (var item in album.Paths)
            {
                switch (item.FileType)
                {
                    case SolutionFileType.Song:
                        // The current song is never copied here, but like every path it still gets
                        // a File entry below.
                        if (item != Context.CurrentSong)
                        {
                            string to = sfs + item.FilenameWithExtension;
                            string from = item.FromAlbumFilePath;

                            // When the source already is the target, for example when saving again
                            // to the same album, nothing is opened or copied.
                            if (!to.Equals(from))
                            {
                                // The source is read from LastFilesystemDevice while the copy is
                                // written through Context.FileSystem, so songs can move from one
                                // device to another.
                                using (var f = LastFilesystemDevice.OpenFile(from))
                                {
                                    Context.FileSystem.CopyFile(f, to);
                                }
                            }
                        }
                        break;
                    case SolutionFileType.Folder:
                        break;
                    case SolutionFileType.AlbumSolution:
                        break;
                    case SolutionFileType.AudioSample:
                        {
                            // AudioSample entries must be ContentFile instances, because the cast
                            // result is used on the next line without a check.
                            var contentOfSong = item as ContentFile;

                            var outSampleFile = sfs + contentOfSong.FilenameWithExtension;

                            progress.SetLoadingState(LoadingState.Loading, string.Format("Saving content '{0}'.", outSampleFile));

                            // The sample is copied only when it isn't already in the album folder,
                            // and it is read from LastFilesystemDevice.
                            if (!contentOfSong.ContentExistInAlbum(outSampleFile))
                            {
                                contentOfSong.LazyCopyContetToAlbum(outSampleFile, LastFilesystemDevice);
                            }
                            break;
                        }
                    case SolutionFileType.Unknown:
                        break;
                }

                // Every path gets a File node, including folders, the album solution and unknown
                // entries. The node stores the relative path and the enum name of its type, and
                // StartUp is always false.
                var fileNameNode = new CustomNode(files) { Name = "File" };
                fileNameNode.AddProperty("FilePath", item.RelativeFilePath);
                fileNameNode.AddProperty("FileType", item.FileType.ToString());
                fileNameNode.AddProperty("StartUp", false);
            }

            album.SolutionPath = newAlbumFilePath;
            album.Filename = filename;


            using (var stream = Context.FileSystem.CreateFile(newAlbumFilePath)) 
            {
                musics.Save(stream);
            }

            LastFilesystemDevice = Context.FileSystem.CurrentDevice;
        }

        /// <summary>
        /// Rejects a null song or file path. The base property "empty" set to exactly "true" makes
        /// the method write only an empty, named tree.
        /// </summary>
        protected override void SaveSong(Song song, FormatProgress progress)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }

            if (song.FilePath == null)
            {
                throw new ArgumentNullException("FilePath");
            }

            // Buffering means a failure during serialisation happens before CreateFile, so no
            // partly written song file is left behind.
            using (var memStream = new MemoryStream())
            {
                var empty = GetProperty("empty") == "true";
                SaveSong(memStream, song, empty);

                using (var stream = Context.FileSystem.CreateFile(song.FilePath))
                {
                    // Without the rewind, CopyTo would start at the end of the buffer and copy
                    // nothing.
                    memStream.Position = 0;
                    memStream.CopyTo(stream);
                }
            }
        }

        /// <summary>
        /// Writes to any stream. The root node is named after song.Filename and is saved even when
        /// empty is true, in which case it holds no stages.
        /// </summary>
        internal void SaveSong(Stream stream, Song song, bool empty)
        {
            var music = new CustomNodeFile(new SimpleC2());
            music.Name = song.Filename;

            if (!empty)
            {
                var maxLoadingProgress = 7d;
                
                // Restarts the stage count so that repeated saves don't keep adding to it.
                m_loadingProgress = 0d;
                SaveMetaData(music, song);
                SaveAllMixers(music, song);
                CalcSavingProgress(++m_loadingProgress, maxLoadingProgress);

                SaveAllSynthesizers(music, song);
                CalcSavingProgress(++m_loadingProgress, maxLoadingProgress);

                SaveAllPatterns(music, song);
                CalcSavingProgress(++m_loadingProgress, maxLoadingProgress);

                SaveAllReferences(music, song);
                CalcSavingProgress(++m_loadingProgress, maxLoadingProgress);

                SaveGlobals(music, song);
                CalcSavingProgress(++m_loadingProgress, maxLoadingProgress);

            }
            music.Save(stream);
        }

        void SaveMetaData(CustomNodeFile music, Song song)
        {
            var metaData = new CustomNode(music) { Name = "MetaData" };
            metaData.AddProperty("Genre", song.Genre);
            metaData.AddProperty("Author", song.Author);
            metaData.AddProperty("Description", song.Description);
        }

        /// <summary>
        /// Reads tempo, bar and cycle positions, PPQ position, time signature and global pitch from
        /// the sequencer's Time. Context.StoreAppStates then adds application state to the same
        /// Globals node.
        /// </summary>
        void SaveGlobals(CustomNode music, Song song, FormatProgress progress = null)
        {
            // SaveSong passes no progress object, so in that path this message is skipped.
            progress?.SetLoadingState(LoadingState.Loading, "Saving global stuff.");

            var gobals = new CustomNode(music);
            gobals.Name = "Globals";

            gobals.AddProperty("BPM", Context.SoundEngine.Sequencer.Time.Tempo);
            gobals.AddProperty("BarStartPosition", Context.SoundEngine.Sequencer.Time.BarStartPosition);
            gobals.AddProperty("CycleStartPosition", Context.SoundEngine.Sequencer.Time.CycleStartPosition);
            gobals.AddProperty("CycleEndPosition", Context.SoundEngine.Sequencer.Time.CycleEndPosition);
            gobals.AddProperty("PpqPosition", Context.SoundEngine.Sequencer.Time.PpqPosition);
            gobals.AddProperty("TimeSignatureDenominator", Context.SoundEngine.Sequencer.Time.TimeSignatureDenominator);
            gobals.AddProperty("TimeSignatureNumerator", Context.SoundEngine.Sequencer.Time.TimeSignatureNumerator);
            gobals.AddProperty("GlobalPitch", Context.SoundEngine.Sequencer.Time.GlobalPitch);

            Context.StoreAppStates(gobals);
        }

        /// <summary>
        /// Writes one Reference node per sequencer reference, and each one points to its pattern
        /// only by the pattern's name.
        /// </summary>
        void SaveAllReferences(CustomNode music, Song song, FormatProgress progress = null)
        {
            progress?.SetLoadingState(LoadingState.Loading, "Saving references.");

            var references = new CustomNode(music);
            references.Name = "References";

            foreach (var item in Context.SoundEngine.Sequencer.References)
            {
                var eachReferenceNode = new CustomNode(references) { Name = "Reference" };
                eachReferenceNode.AddProperty(new Property("Start", item.Start));
                eachReferenceNode.AddProperty(new Property("Stop", item.Stop));
                eachReferenceNode.AddProperty(new Property("Length", item.Length));
                eachReferenceNode.AddProperty(new Property("GraphicLength", item.DisplayLength));
                // FixLength is the inverse of AutoJustifyLength: auto-justify true is written as
                // FixLength false.
                eachReferenceNode.AddProperty(new Property("FixLength", !item.AutoJustifyLength));
                eachReferenceNode.AddProperty(new Property("TrackStationIndex", item.TrackStationIndex));
                eachReferenceNode.AddProperty(new Property("ReferencedToPattern.PatternName", item.ReferencedToPattern.Name));
            }
        }

        void SaveAllPatterns(CustomNode music, Song song, FormatProgress progress = null)
        {
            progress?.SetLoadingState(LoadingState.Loading, "Saving patterns.");

            var pattterns = new CustomNode(music);
            pattterns.Name = "Patterns";

            foreach (var pattern in Context.SoundEngine.Sequencer.Patterns)
            {
                SavePattern(pattterns, pattern);
            }
        }

        /// <summary>
        /// Writes one Pattern node with its name and colour, an Events list of automation curves
        /// and a Sequences list of per-track notes.
        /// </summary>
        public static void SavePattern(CustomNode inNode, Pattern pattern)
        {
            var eachPattern = new CustomNode(inNode);
            eachPattern.Name = "Pattern";
            eachPattern.AddProperty(new Property("PatternName", pattern.Name));
            eachPattern.AddProperty(new Property("Color", pattern.Color));

            var events = new CustomNode(eachPattern);
            events.Name = "Events";

            foreach (var eeachPatternEventP in pattern.Events)
            {
                var eeachPatternEvent = new CustomNode(events);
                eeachPatternEvent.Name = "Event";

                var paramsNode = new CustomNode(eeachPatternEvent);
                paramsNode.Name = "Parameters";
                // Each automated parameter is stored as the ID of its owning DSP plus the
                // parameter's ID in string form.
                for (var i = 0; i < eeachPatternEventP.Parameters.Count; i++)
                {
                    var parameterNode = new CustomNode(paramsNode);
                    var parameter = eeachPatternEventP.Parameters[i];
                    parameterNode.Name = "Parameter";
                    parameterNode.AddProperty("DSP", parameter.Owner.ID);
                    parameterNode.AddProperty("ParameterIndex", parameter.ID.ToString());
                }

                var pointsNode = new CustomNode(eeachPatternEvent);
                pointsNode.Name = "Array";
                // Each point becomes a property keyed by its tick. A point at tick 96, for
                // example, becomes a property named "96" that holds the value's string form.
                for (var i = 0; i < eeachPatternEventP.Points.Count; i++)
                {
                    var pointer = eeachPatternEventP.Points[i];
                    pointsNode.AddProperty(pointer.Tick.ToString(), pointer.Value.ToString());
                }
            }

            var sequences = new CustomNode(eachPattern);
            sequences.Name = "Sequences";

            foreach (var sequence in pattern.Sequences)
            {
                var sequenceNode = new CustomNode(sequences) { Name = "Sequence" };
                // A sequence refers to its track by name, while tracks are saved with IDs
                // elsewhere.
                sequenceNode.AddProperty(new Property("ReferencedToTrack.TrackName", sequence.ReferencedToTrack.Name));

                var notesNode = new CustomNode(sequenceNode);
                notesNode.Name = "Notes";

                foreach (var note in sequence.Notes)
                {
                    // Note Length and Start are stored under the keys TickLength and TickStart.
                    var noteNode = new CustomNode(notesNode) { Name = "Notes" };
                    noteNode.AddProperty(new Property("NoteKey", note.NoteKey));
                    noteNode.AddProperty(new Property("Pan", note.Pan));
                    noteNode.AddProperty(new Property("TickLength", note.Length));
                    noteNode.AddProperty(new Property("TickStart", note.Start));
                    noteNode.AddProperty(new Property("Velocity", note.Velocity));
                }
            }
        }

        /// <summary>
        /// Writes one Track node per sequencer track under "Tracks".
        /// </summary>
        void SaveAllSynthesizers(CustomNode music, Song song, FormatProgress progress = null)
        {
            progress?.SetLoadingState(LoadingState.Loading, "Saving syntherizers.");

            var allsynthesizer = new CustomNode(music);
            allsynthesizer.Name = "Tracks";

            foreach (var track in Context.SoundEngine.Sequencer.Tracks)
            {
                SaveSynthesizer(allsynthesizer, track);
            }
        }


        /// <summary>
        /// Stores the track ID and the ID of its synthesizer's mixer channel, so routing is kept by
        /// ID. DspSynthesizer and its MixerChannel must both be non-null.
        /// </summary>
        public static void SaveSynthesizer(CustomNode inNode, Track track)
        {
            var trackNode = new CustomNode(inNode) { Name = "Track" };
            trackNode.AddProperty(new Property("TrackID", track.ID));
            trackNode.AddProperty(new Property("MixerChannelID", track.DspSynthesizer.MixerChannel.ID));

            var synthesizer = new CustomNode(trackNode);
            synthesizer.Name = "Synthesizer";

            var synth = track.DspSynthesizer;
            synthesizer.AddProperty(new Property("DspID", synth.ID));
            synthesizer.AddProperty(new Property("DspName", synth.Name));
            synthesizer.AddProperty(new Property("TrackName", track.Name));
            synthesizer.AddProperty(new Property("Color", track.Color));
            SaveDspDataAndParameters(synth, synthesizer);
        }


        /// <summary>
        /// The master channel goes under MainMixer and every other channel under AdditionalMixers,
        /// each wrapped in its own Mixer node.
        /// </summary>
        void SaveAllMixers(CustomNode music, Song song, FormatProgress progress = null)
        {
            progress?.SetLoadingState(LoadingState.Loading, "Saving mixer channels.");

            var mixerGlobal = new CustomNode(music) { Name = "Mixers" };

            var mixerMaster = new CustomNode(mixerGlobal);
            mixerMaster.Name = "MainMixer";
            SaveMixerChannel(Context.SoundEngine.Mixerboard.MasterMixerChannel, mixerMaster);

            var additionalMixers = new CustomNode(mixerGlobal);
            additionalMixers.Name = "AdditionalMixers";

            foreach (var mixer in Context.SoundEngine.Mixerboard.MixerChannels)
            {
                SaveMixerChannel(mixer, additionalMixers);
            }
        }


        /// <summary>
        /// An Inputs node is written only when an audio input is connected, and it records that
        /// input by name. Effects are written in list order, each with its ID, name and DSP state.
        /// </summary>
        public static void SaveMixerChannel(MixerChannel mixer, CustomNode inNode)
        {
            var eachMixer = new CustomNode(inNode);
            eachMixer.Name = "Mixer";
            eachMixer.AddProperty(new Property("ID", mixer.ID));
            eachMixer.AddProperty(new Property("UniqueName", mixer.Name));
            eachMixer.AddProperty(new Property("Volyme", mixer.Volyme));
            eachMixer.AddProperty(new Property("Pan", mixer.Pan));
            eachMixer.AddProperty(new Property("FXEnable", mixer.FXEnable));
            eachMixer.AddProperty(new Property("Active", mixer.Active));

            if (mixer.AudioInputConnect != null)
            {
                var inputs = new CustomNode(eachMixer) { Name = "Inputs" };
                inputs.AddProperty("Input", mixer.AudioInputConnect.Name);
            }

            var effectsNode = new CustomNode(eachMixer);
            effectsNode.Name = "Effects";

            foreach (var dsp in mixer.Effects)
            {
                var effect = new CustomNode(effectsNode);
                effect.Name = "Effect";
                effect.AddProperty(new Property("DspID", dsp.ID));
                effect.AddProperty(new Property("DspName", dsp.Name));
                SaveDspDataAndParameters(dsp, effect);
            }
        }


        /// <summary>
        /// Adds three children: EData for the plugin's own data, Parameters keyed by index, and
        /// EDataUI for the plugin's UI data.
        /// </summary>
        public static void SaveDspDataAndParameters(SoundEngine3.DspPlugins.BaseDspPluginInstance dsp, CustomNode inNode)
        {
            var data = new CustomNode(inNode);
            data.Name = "EData";
            dsp.SaveData(data);

            var parameters = new CustomNode(inNode);
            parameters.Name = "Parameters";

            var parameterCount = dsp.Parameters.Count;
            // Properties are named by position, so the third parameter is stored as "2". Reading
            // them back relies on the same parameter order.
            for (var i = 0; i < parameterCount; i++)
            {
                var parameter = dsp.Parameters[i];
                // Flags are compared for equality, so only parameters whose flags are exactly
                // ContentFileType store a file path. A missing file is written as the text "NULL".
                if (parameter.Flags == SoundEngine3.DspPlugins.Meta.ParameterPropertiesFlags.ContentFileType)
                {
                    var file = parameter.RawObjectValue as ContentFile;

                    if (file == null)
                    {
                        parameters.AddProperty(i.ToString(), "NULL");
                    }
                    else
                    {
                        parameters.AddProperty(i.ToString(), file.RelativeFilePath);
                    }
                }
                else
                {
                    parameters.AddProperty(i.ToString(), parameter.RawValue);
                }
            }

            var additionalData = new CustomNode(inNode);
            additionalData.Name = "EDataUI";
            dsp.SaveDataUI(additionalData);
        }

        void CalcSavingProgress(double step, double maxSteps)
        {
        }
    }
}
