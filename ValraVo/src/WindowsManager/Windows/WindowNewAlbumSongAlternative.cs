/*
 * Whether the new album song window creates an album or adds a song.
 */
namespace ValraVo.WindowsManager.Windows
{
    public enum WindowNewAlbumSongAlternative
    {
        NewAlbum,
        AddSong
    }
}
