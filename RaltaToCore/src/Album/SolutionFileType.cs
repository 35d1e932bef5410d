/*
 * Kinds of album entry; SaveAlbum stores each entry's kind by enum name, so renaming a member
 * changes saved files.
 */
namespace RaltaTo.Core.Album
{
    public enum SolutionFileType
    {
        Folder,
        AlbumSolution,
        Song,
        AudioSample,
        Unknown,
        None
    }
}
