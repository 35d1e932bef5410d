namespace RaltaTo.Core.Formats
{
    /// <summary>
    /// Writes albums and songs. The context and the controller call the Internal* methods.
    /// </summary>
    public abstract class BaseExportFormat : BaseFormat
    {
        protected abstract void SaveAlbum(Album.AlbumSolutionFile album, string path, FormatProgress progress);
        protected abstract void SaveSong(Album.Song song, FormatProgress progress);

        internal void InternalSaveAlbum(Album.AlbumSolutionFile album, string path, FormatProgress progress)
        {
            SaveAlbum(album, path, progress);
        }

        internal void InternalSaveSong(Album.Song song, FormatProgress progress)
        {
            SaveSong(song, progress);
        }
    }
}
