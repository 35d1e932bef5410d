using RaltaTo.Core.Utils;

namespace RaltaTo.Core.Album
{
    /// <summary>
    /// A song of an album. Creating it adds it to the album; its file is "&lt;name&gt;.zssong" in
    /// the album's content folder.
    /// </summary>
    public class Song : SolutionFile
    {
        public const string EXTENSION = ".zssong";

        /// <summary>
        /// A name given with folders, as the album index stores it, keeps its last part only.
        /// </summary>
        public Song(AlbumSolutionFile album, string songName)
            : base(album)
        {
            Filename = StringUtils.GetFilenameOrFolderNameFromFullPath(songName);
            album.AddFile(this);
        }

        public override SolutionFileType FileType
        {
            get { return SolutionFileType.Song; }
        }

        public override string FilenameWithExtension
        {
            get { return Filename + EXTENSION; }
        }

        public string SongName
        {
            get { return Filename; }
        }

        /// <summary>
        /// Empty until set; the project format writes them as they are.
        /// </summary>
        public string Author { get; set; } = string.Empty;
        public string Genre { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
