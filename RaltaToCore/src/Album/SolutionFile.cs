namespace RaltaTo.Core.Album
{
    /// <summary>
    /// An entry of an album: the album itself, a song or a content file. Files of an album lie in
    /// the album's content folder, "&lt;folder of the album file&gt;/&lt;album name&gt;/", and the
    /// album index names them relative to that folder, as "&lt;file&gt;", so the album can move or
    /// be saved under another name.
    /// </summary>
    public abstract class SolutionFile
    {
        protected SolutionFile(AlbumSolutionFile rootAlbum)
        {
            RootAlbum = rootAlbum;
        }

        /// <summary>
        /// The album the entry belongs to; an album is its own root.
        /// </summary>
        public AlbumSolutionFile RootAlbum { get; protected set; }

        public abstract SolutionFileType FileType { get; }

        /// <summary>
        /// The name without folder and extension.
        /// </summary>
        public virtual string Filename { get; set; }

        public abstract string FilenameWithExtension { get; }

        /// <summary>
        /// The path the entry was last read from or written to, as the formats set it.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The path as the album index stores it: relative to the album's content folder.
        /// </summary>
        public virtual string RelativeFilePath
        {
            get { return FilenameWithExtension; }
        }

        /// <summary>
        /// The full path of the entry in its album's content folder.
        /// </summary>
        public virtual string FromAlbumFilePath
        {
            get { return RootAlbum.SolutionFolder + "/" + RootAlbum.Filename + "/" + RelativeFilePath; }
        }

        public string Label
        {
            get { return Filename; }
        }

        public string ToolTip
        {
            get { return FromAlbumFilePath; }
        }

        public override string ToString()
        {
            return FilenameWithExtension;
        }
    }
}
