namespace RaltaTo.Core.Formats
{
    /// <summary>
    /// Reads albums and songs. OpenAlbum fills the album's index; the context then opens its first
    /// song with OpenSong, which loads the song into the sound engine.
    /// </summary>
    public abstract class BaseImportFormat : BaseFormat
    {
        public abstract void OpenAlbum(string path, Album.AlbumSolutionFile album, FormatProgress progress);
        public abstract void OpenSong(Album.Song song, FormatProgress progress);
    }
}
