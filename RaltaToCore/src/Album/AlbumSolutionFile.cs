using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Utils;

namespace RaltaTo.Core.Album
{
    /// <summary>
    /// An album: its solution file and the index of its songs and content files. The files lie in
    /// the content folder "&lt;SolutionFolder&gt;/&lt;Filename&gt;/".
    /// </summary>
    public class AlbumSolutionFile : SolutionFile
    {
        RaltaToContext mContext;
        List<SolutionFile> mPaths = new List<SolutionFile>();
        List<Song> mSongs = new List<Song>();

        /// <summary>
        /// The path is the album's solution file; its file name without extension names the album.
        /// </summary>
        public AlbumSolutionFile(string path, RaltaToContext context)
            : base(null)
        {
            mContext = context;
            RootAlbum = this;
            SolutionPath = path;
            Filename = StringUtils.GetFilenameFromFullPath(path);
            Paths = new ReadOnlyCollection<SolutionFile>(mPaths);
            Songs = new ReadOnlyCollection<Song>(mSongs);
        }

        public override SolutionFileType FileType
        {
            get { return SolutionFileType.AlbumSolution; }
        }

        public string SolutionPath { get; set; }

        /// <summary>
        /// The folder that holds the solution file, without a trailing '/'.
        /// </summary>
        public string SolutionFolder
        {
            get { return StringUtils.GetPathFromFullPath(SolutionPath); }
        }

        public override string FilenameWithExtension
        {
            get { return StringUtils.GetFilenameOrFolderNameFromFullPath(SolutionPath); }
        }

        public override string RelativeFilePath
        {
            get { return FilenameWithExtension; }
        }

        public override string FromAlbumFilePath
        {
            get { return SolutionPath; }
        }

        /// <summary>
        /// Songs and content files, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<SolutionFile> Paths { get; private set; }

        public ReadOnlyCollection<Song> Songs { get; private set; }

        public string AlbumGenre { get; set; }

        /// <summary>
        /// The file system the album was read from or written to last; null while the album only
        /// exists in memory.
        /// </summary>
        public FileSystemPluginBase LoadedFromFileSystem { get; private set; }

        public bool IsInMemory
        {
            get { return LoadedFromFileSystem == null; }
        }

        public void Loaded(FileSystemPluginBase fileSystem)
        {
            LoadedFromFileSystem = fileSystem;
        }

        internal void AddFile(SolutionFile file)
        {
            if (file.RootAlbum != this)
            {
                throw new ArgumentException("The file belongs to another album.");
            }

            mPaths.Add(file);
            if (file is Song)
            {
                mSongs.Add((Song)file);
            }
        }

        /// <summary>
        /// Takes in a content file named by its path relative to the album, as the index stores
        /// it. Like a song read from the index it is not announced: the opener lists the album's
        /// files once the album itself is shown.
        /// </summary>
        public ContentFile AddAudioSample(string relativePath)
        {
            var contentFile = new ContentFile(mContext, this, relativePath);
            AddFile(contentFile);
            return contentFile;
        }

        /// <summary>
        /// Finds an entry by its path relative to the album, or by its full path.
        /// </summary>
        public SolutionFile GetFile(string path, bool relativePath)
        {
            foreach (SolutionFile file in mPaths)
            {
                if ((relativePath ? file.RelativeFilePath : file.FromAlbumFilePath).Equals(path))
                {
                    return file;
                }
            }
            return null;
        }

        public bool ContainsFile(ContentFile contentFile)
        {
            return mPaths.Contains(contentFile);
        }

        public void RemoveFile(SolutionFile file)
        {
            if (file is Song)
            {
                RemoveSong((Song)file);
            }
            else
            {
                mPaths.Remove(file);
            }
        }

        /// <summary>
        /// The context's current song stays current when removed: it is still the song in the
        /// sound engine, and its album stays the current album. An album left with no songs (as
        /// closing it leaves it) leaves the context without a current song and album.
        /// </summary>
        public void RemoveSong(Song song)
        {
            mPaths.Remove(song);
            mSongs.Remove(song);
            if (mContext.CurrentAlbum == this && mSongs.Count == 0)
            {
                mContext.CurrentSong = null;
            }
        }

        /// <summary>
        /// The name itself when no song of the album has it, else the name with the lowest free
        /// number, as "Song 2".
        /// </summary>
        public string GetUniqueSongName(string songName)
        {
            var names = new UniqueNameCorrector();
            foreach (Song song in mSongs)
            {
                names.AddName(song.Filename);
            }
            return names.GetUniqueName(songName);
        }
    }
}
