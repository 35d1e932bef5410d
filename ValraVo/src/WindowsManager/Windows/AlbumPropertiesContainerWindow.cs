/*
 * Controller for the album properties window that tracks song file renames during editing and
 * moves the files when the window closes. Callers bracket each song edit with SongBeginUpdate and
 * SongEndUpdate. The first records the song's album file path once; the second records the current
 * path, refreshes every exporter viewer with the song's album and notifies the archive interface.
 * Close moves each renamed file and then saves the album. SetAlbumPropertiesTypes supplies the
 * viewers that OnShown and SongEndUpdate push the album to.
 */
using System.Collections.Generic;
using static SharpDepend.Manager;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using ValraVo.WindowsManager.Windows.Album;
namespace ValraVo.WindowsManager.Windows
{
    public class AlbumPropertiesContainerWindow : Controller<IAlbumPropertiesContainerWindow>
    {
        /// <summary>
        /// Holds the old and new album file path of one song across an edit session.
        /// </summary>
        private class ChangedSongInfo
        {
            public string OldFilename;
            public string NewFilename;
            public ChangedSongInfo(string oldFilename)
            {
                OldFilename = oldFilename;
                NewFilename = null;
            }
            internal bool HasChanged()
            {
                // Uses ordinal string comparison, so paths that differ only in letter case count
                // as changed.
                return !OldFilename.Equals(NewFilename);
            }
        }
        private IValraVoApplication mApplication;
        private IEnumerable<BaseExporterViewer> mAlbumPropertiesList;
        private Dictionary<Song, ChangedSongInfo> mChangedSongsFilename;
        private AlbumSolutionFile mAlbum;
        public AlbumPropertiesContainerWindow(IValraVoApplication application, IAlbumPropertiesContainerWindow viewer)
            : base(viewer)
        {
            mChangedSongsFilename = new Dictionary<Song, ChangedSongInfo>();
            mApplication = application;
        }
        public void OnShown(AlbumSolutionFile currenAlbum)
        {
            mAlbum = currenAlbum;
            if (mAlbumPropertiesList != null)
            {
                foreach (var prop in mAlbumPropertiesList)
                {
                    prop.Controller.SetAlbum(mAlbum);
                }
            }
        }
        public void SongBeginUpdate(Song song)
        {
            // Only the first begin for a song stores the old path. Repeated edits before saving
            // therefore still move the file from the original path to the latest one.
            if (!mChangedSongsFilename.ContainsKey(song))
            {
                mChangedSongsFilename.Add(song, new ChangedSongInfo(song.FromAlbumFilePath));
            }
        }
        public void SongEndUpdate(Song song)
        {
            if (!mChangedSongsFilename.ContainsKey(song)) throw new PrireNexHostException("You must call SongBeginUpdate before you has update the first song information.");
            mChangedSongsFilename[song].NewFilename = song.FromAlbumFilePath;
            // Walks the list set by SetAlbumPropertiesTypes, so that call must come first.
            foreach (var prop in mAlbumPropertiesList)
            {
                prop.OnSetAlbum(song.RootAlbum);
            }
            mApplication.Core.ZSController.HostApplication.SolutionsArchiveInterface.OnUpdateItem(song);
        }
        public void Close()
        {
            // Files are moved before the album is saved.
            SaveUpdatedFilenames();
            mApplication.Core.ZSController.SaveAlbum();
        }
        public void SetAlbumPropertiesTypes(IEnumerable<BaseExporterViewer> albumPropertiesList)
        {
            mAlbumPropertiesList = albumPropertiesList;
            Viewer.OnSetAlbumPropertiesTypes(albumPropertiesList);
        }
        public void SelectSong(Song song)
        {
            Viewer.OnSelectedSong(song);
        }
        public void SaveUpdatedFilenames()
        {
            foreach (var entry in mChangedSongsFilename)
            {
                if (entry.Value.HasChanged())
                {
                    FileManager.MoveFile(entry.Value.OldFilename, entry.Value.NewFilename);
                }
            }
            // Clearing ends the session, so a later begin records the moved file's path as the new
            // old path.
            mChangedSongsFilename.Clear();
        }
    }
}
