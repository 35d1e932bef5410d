// Stand-in for the OneDrive SDK's ODItem (see ODConnection.cs).
using System.IO;
using System.Threading.Tasks;

namespace OneDrive
{
    /// <summary>
    /// A file (File set) or folder (Folder set) on the drive.
    /// </summary>
    public class ODItem
    {
        string mLocalPath;

        public string Name { get; private set; }
        public ODFileFacet File { get; private set; }
        public ODFolderFacet Folder { get; private set; }

        internal static ODItem FromLocalPath(string localPath)
        {
            bool isFolder = Directory.Exists(localPath);
            return new ODItem()
            {
                mLocalPath = localPath,
                Name = Path.GetFileName(localPath),
                File = isFolder ? null : new ODFileFacet(),
                Folder = isFolder ? new ODFolderFacet() : null
            };
        }

        /// <summary>
        /// The file's content, read whole into memory.
        /// </summary>
        public Task<Stream> GetContentStreamAsync(ODConnection connection, StreamDownloadOptions options)
        {
            if (File == null)
                throw new IOException(Name + " is no file.");
            return Task.FromResult<Stream>(new MemoryStream(System.IO.File.ReadAllBytes(mLocalPath)));
        }
    }
}
