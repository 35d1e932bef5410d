using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using SharpDepend.Classes.Threading;
using SharpDepend.Storage;
using RaltaTo.Core.Album;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Utils;

namespace RaltaTo.Core
{
    /// <summary>
    /// What the program and its plugins share: the sound engine, the file systems, the open album
    /// and song, the album and song formats, and two background pools. The program derives from it
    /// and fills in the hooks that reach its user interface.
    /// </summary>
    public abstract class RaltaToContext : IDisposable
    {
        List<BaseImportFormat> mImportFormats = new List<BaseImportFormat>();
        List<BaseExportFormat> mExportFormats = new List<BaseExportFormat>();
        int mNativeImportFormats;
        int mNativeExportFormats;

        protected RaltaToContext()
        {
            ImportFormats = new ReadOnlyCollection<BaseImportFormat>(mImportFormats);
            ExportFormats = new ReadOnlyCollection<BaseExportFormat>(mExportFormats);
            Pool = new ThreadPool("RaltaTo pool");
            PoolDelayed = new ThreadPoolDelayed();
        }

        public SoundEngine3.SoundEngine SoundEngine { get; private set; }

        public FileSystemManager FileSystem { get; private set; }

        /// <summary>
        /// The album of the current song; null while no song is open.
        /// </summary>
        public AlbumSolutionFile CurrentAlbum
        {
            get { return CurrentSong == null ? null : CurrentSong.RootAlbum; }
        }

        public Song CurrentSong { get; set; }

        /// <summary>
        /// The program's own formats come first, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<BaseImportFormat> ImportFormats { get; private set; }
        public ReadOnlyCollection<BaseExportFormat> ExportFormats { get; private set; }

        /// <summary>
        /// Runs posted work in order on one background thread, from Initialize until Dispose.
        /// </summary>
        public ThreadPool Pool { get; private set; }
        public ThreadPoolDelayed PoolDelayed { get; private set; }

        public abstract LoadingState LoadingState { get; }

        protected void Initialize(SoundEngine3.SoundEngine soundEngine, FileSystemManager fileSystem)
        {
            SoundEngine = soundEngine;
            FileSystem = fileSystem;
            Pool.Start();
            PoolDelayed.Start();
        }

        public virtual void Dispose()
        {
            Pool.Stop();
            PoolDelayed.Stop();
        }

        #region Formats

        public void AddImportFormat(BaseImportFormat format)
        {
            format.Initialize(this);
            mImportFormats.Add(format);
        }

        public void AddExportFormat(BaseExportFormat format)
        {
            format.Initialize(this);
            mExportFormats.Add(format);
        }

        public void AddNativeImportFormat(BaseImportFormat format)
        {
            format.Initialize(this);
            mImportFormats.Insert(mNativeImportFormats++, format);
        }

        public void AddNativeExportFormat(BaseExportFormat format)
        {
            format.Initialize(this);
            mExportFormats.Insert(mNativeExportFormats++, format);
        }

        /// <summary>
        /// The first format whose album or song file ending the path has, ignoring case, and that
        /// accepts the file when it exists; null when none does.
        /// </summary>
        public BaseImportFormat GetImportFormat(string path, out bool isAlbum)
        {
            foreach (BaseImportFormat format in mImportFormats)
            {
                bool? album = MatchFileType(format, path);
                if (album != null && FileSupported(format, path))
                {
                    isAlbum = album.Value;
                    return format;
                }
            }
            isAlbum = false;
            return null;
        }

        public BaseExportFormat GetExportFormat(string path, out bool isAlbum)
        {
            foreach (BaseExportFormat format in mExportFormats)
            {
                bool? album = MatchFileType(format, path);
                if (album != null)
                {
                    isAlbum = album.Value;
                    return format;
                }
            }
            isAlbum = false;
            return null;
        }

        /// <summary>
        /// True for an album file ending, false for a song file ending, null for neither.
        /// </summary>
        static bool? MatchFileType(BaseFormat format, string path)
        {
            foreach (string type in format.AlbumFilenameType)
            {
                if (path.EndsWith(type, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            foreach (string type in format.SongFilenameType)
            {
                if (path.EndsWith(type, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return null;
        }

        bool FileSupported(BaseImportFormat format, string path)
        {
            if (!FileSystem.PathExist(path))
            {
                return true;
            }
            using (Stream stream = FileSystem.OpenFile(path))
            {
                return format.FileSupported(stream);
            }
        }

        /// <summary>
        /// The file dialog filter of all import formats, as "Name|*.a;*.b|Name2|*.c".
        /// </summary>
        public string GetImportFormatFileSupports()
        {
            return GetFileSupports(mImportFormats);
        }

        public string GetExportFormatFileSupports()
        {
            return GetFileSupports(mExportFormats);
        }

        static string GetFileSupports(IEnumerable<BaseFormat> formats)
        {
            var filter = new StringBuilder();
            foreach (BaseFormat format in formats)
            {
                AddFilter(filter, format.AlbumFormatName, format.AlbumFilenameType);
                AddFilter(filter, format.SongFormatName, format.SongFilenameType);
            }
            return filter.ToString();
        }

        static void AddFilter(StringBuilder filter, string name, string[] types)
        {
            if (types.Length == 0)
            {
                return;
            }
            if (filter.Length > 0)
            {
                filter.Append('|');
            }
            filter.Append(name).Append('|');
            for (int i = 0; i < types.Length; i++)
            {
                filter.Append(i == 0 ? "*" : ";*").Append(types[i]);
            }
        }

        #endregion

        #region Albums and songs

        /// <summary>
        /// Reads the album with the format of its file ending, makes its first song the current
        /// song and loads that song into the sound engine. A song file (the import dialog lists
        /// the song formats too) opens as an album of that one song.
        /// </summary>
        public AlbumSolutionFile OpenAlbum(string path)
        {
            bool isAlbum;
            BaseImportFormat format = GetImportFormat(path, out isAlbum);
            if (format == null)
            {
                throw new NotSupportedException("No format reads '" + path + "'.");
            }

            var album = new AlbumSolutionFile(path, this);
            if (isAlbum)
            {
                format.OpenAlbum(path, album, new FormatProgress());
            }
            else
            {
                new Song(album, album.Filename).FilePath = path;
            }
            if (album.Songs.Count > 0)
            {
                CurrentSong = album.Songs[0];
                OpenSong(format, CurrentSong);
            }
            format.Problems.Report();
            return album;
        }

        public void OpenSong(BaseImportFormat format, Song song)
        {
            format.OpenSong(song, new FormatProgress());
            format.Problems.Report();
        }

        /// <summary>
        /// Writes the album index and its files to the path with the format of its file ending,
        /// then the current song when it belongs to the album, into the album's (new) content
        /// folder. A song format (the export dialog lists them too) writes the current song to the
        /// path.
        /// </summary>
        public void SaveAlbum(AlbumSolutionFile album, string path)
        {
            bool isAlbum;
            BaseExportFormat format = GetExportFormat(path, out isAlbum);
            if (format == null)
            {
                throw new NotSupportedException("No format writes '" + path + "'.");
            }

            var progress = new FormatProgress();
            if (!isAlbum)
            {
                CurrentSong.FilePath = path;
                format.InternalSaveSong(CurrentSong, progress);
                format.Problems.Report();
                return;
            }
            format.InternalSaveAlbum(album, path, progress);

            Song song = CurrentSong;
            if (song != null && song.RootAlbum == album)
            {
                song.FilePath = song.FromAlbumFilePath;
                BaseExportFormat songFormat = GetExportFormat(song.FilePath, out isAlbum);
                songFormat.InternalSaveSong(song, progress);
                songFormat.Problems.Report();
            }
            format.Problems.Report();
        }

        /// <summary>
        /// Removes a song or content file from its album; content goes through RemoveContentFile.
        /// </summary>
        public void RemoveAlbumFile(SolutionFile file)
        {
            var content = file as ContentFile;
            if (content != null)
            {
                RemoveContentFile(content, false);
            }
            else
            {
                file.RootAlbum.RemoveFile(file);
            }
        }

        /// <summary>
        /// Sets the defaults a new song starts with; the same the project format falls back to.
        /// </summary>
        public void SetDefaultGlobalSettings()
        {
            var time = SoundEngine.Sequencer.Time;
            time.Tempo = 130.0;
            time.BarStartPosition = 0.0;
            time.CycleStartPosition = 0.0;
            time.CycleEndPosition = time.PpqResolution * 4.0;
            time.PpqPosition = 0.0;
            time.TimeSignatureDenominator = 4;
            time.TimeSignatureNumerator = 4;
            time.GlobalPitch = 0.0;
        }

        #endregion

        #region Content files

        /// <summary>
        /// Adds the content file to the album unless it is there, and tells the program.
        /// </summary>
        public ContentFile InitializeAndAddContentFile(AlbumSolutionFile album, ContentFile contentFile)
        {
            if (!album.ContainsFile(contentFile))
            {
                album.AddFile(contentFile);
                OnAlbumItemAdded(album, contentFile);
            }
            return contentFile;
        }

        /// <summary>
        /// The content file of the album with the relative path, or null.
        /// </summary>
        public ContentFile GetContentFileByFileItem(AlbumSolutionFile album, string relativePath)
        {
            return album.GetFile(relativePath, true) as ContentFile;
        }

        public ContentFile GetContentFileByFileItem(string relativePath)
        {
            return GetContentFileByFileItem(CurrentAlbum, relativePath);
        }

        /// <summary>
        /// Takes a file that already lies in the current album's content folder into the album.
        /// </summary>
        public ContentFile IncludeRelativeFileAsContentFile(string relativePath)
        {
            return InitializeAndAddContentFile(CurrentAlbum, new ContentFile(this, CurrentAlbum, relativePath));
        }

        /// <summary>
        /// Creates a new file in the current album's content folder, named after the file name
        /// and made unique, and adds it to the album. The caller writes the content to the stream
        /// and disposes it.
        /// </summary>
        public ContentFile CreateUniqueContentFile(string filename, out Stream stream)
        {
            AlbumSolutionFile album = CurrentAlbum;
            string folder = album.SolutionFolder + "/" + album.Filename + "/";
            if (!FileSystem.PathExist(folder, true))
            {
                FileSystem.CreateFolder(folder);
            }

            string path = GetUniqueFilenamePath(folder + StringUtils.GetFilenameOrFolderNameFromFullPath(filename), FileSystem);
            stream = FileSystem.CreateFile(path);
            return InitializeAndAddContentFile(album, new ContentFile(this, album, path));
        }

        public bool ContentFileExistOnDisk(ContentFile contentFile)
        {
            return FileSystem.PathExist(contentFile.ReadPath);
        }

        public Stream OpenContentFile(ContentFile contentFile)
        {
            return contentFile.GetStream();
        }

        /// <summary>
        /// The path itself when no file has it on the platform's file system, else the path with
        /// the lowest free number added to the file name: "a/kick.wav" gives "a/kick 2.wav".
        /// </summary>
        public static string GetUniqueFilenamePath(string path)
        {
            return GetUniqueFilenamePath(path, SharpDepend.Manager.FileManager);
        }

        static string GetUniqueFilenamePath(string path, SharpDepend.IFileManagerManager fileSystem)
        {
            string folder = StringUtils.GetPathFromFullPath(path);
            string prefix = folder.Length > 0 || path.StartsWith("/") ? folder + "/" : string.Empty;
            string name = StringUtils.GetFilenameFromFullPath(path);
            string extension = StringUtils.GetFilenameExtensionFromFullPath(path);
            if (extension.Length > 0)
            {
                extension = "." + extension;
            }

            string unique = path;
            for (int i = 2; fileSystem.PathExist(unique); i++)
            {
                unique = prefix + name + " " + i + extension;
            }
            return unique;
        }

        /// <summary>
        /// Tells the program, and the synthesizers of the tracks that use the content file, that
        /// its content or place changed.
        /// </summary>
        internal void RaiseContentUpdated(ContentFile contentFile)
        {
            ContentUpdated(contentFile);
            lock (SoundEngine.SoundEngineContext.SoundLocker)
            {
                foreach (SoundEngine3.SequenceContent.Track track in SoundEngine.Sequencer.Tracks)
                {
                    var synthesizer = track.DspSynthesizer as DspPlugins.CoreDspSynthesizerPlugin;
                    if (synthesizer != null && synthesizer.ContentFiles.Contains(contentFile))
                    {
                        synthesizer.ContentFileHasUpdated(contentFile);
                    }
                }
            }
        }

        #endregion

        #region Hooks of the program

        protected abstract void OnAlbumItemAdded(AlbumSolutionFile album, ContentFile contentFile);

        /// <summary>
        /// Called when a content file's content or place changed.
        /// </summary>
        internal abstract void ContentUpdated(ContentFile contentFile);

        public abstract void RemoveContentFile(ContentFile contentFile, bool forceRemove);

        /// <summary>
        /// The album's content file of the file at the path, taken into the album when it is not
        /// there yet.
        /// </summary>
        public abstract ContentFile CopyFileItemToAlbum(string filePath);

        /// <summary>
        /// Writes the program's view state into a song being saved; the formats call it.
        /// </summary>
        public abstract void StoreAppStates(CustomNode node);

        public abstract void RestoreAppStates(CustomNode node);

        public abstract void ReportProblem(string message);

        #endregion
    }
}
