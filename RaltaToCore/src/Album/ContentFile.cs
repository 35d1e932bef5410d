using System.IO;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Utils;

namespace RaltaTo.Core.Album
{
    /// <summary>
    /// A file an album uses, such as an audio sample. It is read from its place in the album's
    /// content folder; a file taken in from elsewhere is read from where it came from until the
    /// next album save copies it in (see LazyCopyContetToAlbum). Without an album the file stays
    /// where it is.
    /// </summary>
    public class ContentFile : SolutionFile
    {
        RaltaToContext mContext;
        string mSourcePath;
        string mFilenameWithExtension;
        bool mCopyPending;

        /// <summary>
        /// The path may be the full path of any file or a path relative to the album; only its
        /// file name places it in the album.
        /// </summary>
        public ContentFile(RaltaToContext context, AlbumSolutionFile album, string path)
            : base(album)
        {
            mContext = context;
            mSourcePath = path;
            mFilenameWithExtension = StringUtils.GetFilenameOrFolderNameFromFullPath(path);
        }

        public override SolutionFileType FileType
        {
            get { return SolutionFileType.AudioSample; }
        }

        public override string Filename
        {
            get { return StringUtils.GetFilenameFromFullPath(mFilenameWithExtension); }
            set
            {
                string extension = StringUtils.GetFilenameExtensionFromFullPath(mFilenameWithExtension);
                mFilenameWithExtension = extension.Length == 0 ? value : value + "." + extension;
            }
        }

        public override string FilenameWithExtension
        {
            get { return mFilenameWithExtension; }
        }

        public override string RelativeFilePath
        {
            get { return RootAlbum == null ? mSourcePath : base.RelativeFilePath; }
        }

        public override string FromAlbumFilePath
        {
            get { return RootAlbum == null ? mSourcePath : base.FromAlbumFilePath; }
        }

        /// <summary>
        /// Set when the file may go once nothing uses it any more.
        /// </summary>
        public bool AllowAutomaticRemoveWhenNotUsed { get; set; }

        /// <summary>
        /// Opens the content for reading: from the album when it is there, else from where it
        /// came from.
        /// </summary>
        public Stream GetStream()
        {
            return mContext.FileSystem.OpenFile(ReadPath);
        }

        /// <summary>
        /// Where the content is read from.
        /// </summary>
        internal string ReadPath
        {
            get { return !mCopyPending && mContext.FileSystem.PathExist(FromAlbumFilePath) ? FromAlbumFilePath : mSourcePath; }
        }

        /// <summary>
        /// Marks the file to be copied into the album's content folder on the next album save.
        /// </summary>
        public void LazyCopyContetToAlbum()
        {
            mCopyPending = true;
        }

        /// <summary>
        /// True when the album file at the path holds this content, so a save need not copy it.
        /// </summary>
        public bool ContentExistInAlbum(string albumFilePath)
        {
            return !mCopyPending && mContext.FileSystem.PathExist(albumFilePath);
        }

        /// <summary>
        /// Copies the content to the path, reading it with the file system it was read from: from
        /// where it came from while a copy is pending, else from its present place in the album.
        /// </summary>
        public void LazyCopyContetToAlbum(string toAlbumFilePath, FileSystemPluginBase fromFileSystem)
        {
            string from = mCopyPending ? mSourcePath : FromAlbumFilePath;
            using (Stream stream = fromFileSystem.OpenFile(from))
            {
                mContext.FileSystem.CopyFile(stream, toAlbumFilePath);
            }
            mCopyPending = false;
            mContext.RaiseContentUpdated(this);
        }
    }
}
