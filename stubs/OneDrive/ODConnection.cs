// Stand-in for the OneDrive SDK's ODConnection: the drive is a local folder (LocalFolder), an
// item path "/drive/special/approot:/a:/b" names LocalFolder/approot/a/b.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OneDrive
{
    /// <summary>
    /// A signed-in connection to the drive; reads and writes files and folders under LocalFolder.
    /// </summary>
    public class ODConnection
    {
        /// <summary>
        /// Folder that holds the drive's content.
        /// </summary>
        public static string LocalFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneDrive");

        /// <summary>
        /// Both are only stored: nothing here goes to the service, while the SDK's connection sends
        /// its requests to RootUrl signed with Authentication.
        /// </summary>
        public string RootUrl { get; private set; }
        public IAuthenticationInfo Authentication { get; private set; }

        public ODConnection(string rootUrl, IAuthenticationInfo authentication)
        {
            RootUrl = rootUrl;
            Authentication = authentication;
        }

        public static ODItemReference ItemReferenceForSpecialFolder(string specialFolder, string path = null, string driveId = null)
        {
            return new ODItemReference() { Path = "/drive/special/" + specialFolder, DriveId = driveId };
        }

        public Task<ODItemCollection> GetChildrenOfItemAsync(ODItemReference item, ChildrenRetrievalOptions options)
        {
            var path = LocalPath(item);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(item.Path);
            // All children come back at once, folders first, with no next page; the OneDrive
            // service hands long listings back in pages.
            var children = Directory.GetDirectories(path).Concat(Directory.GetFiles(path)).Select(ODItem.FromLocalPath);
            return Task.FromResult(new ODItemCollection() { Collection = children.ToArray() });
        }

        public Task<ODItem> GetItemAsync(ODItemReference item, ItemRetrievalOptions options)
        {
            var path = LocalPath(item);
            if (!File.Exists(path) && !Directory.Exists(path))
                throw new FileNotFoundException(item.Path);
            return Task.FromResult(ODItem.FromLocalPath(path));
        }

        public Task<ODItem> PutNewFileToParentItemAsync(ODItemReference parent, string fileName, Stream content, ItemUploadOptions options)
        {
            var folder = LocalPath(parent);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            if (File.Exists(path) && options.NameConflict != NameConflictBehavior.Replace)
                throw new IOException(fileName + " exists.");
            using (var file = File.Create(path))
                content.CopyTo(file);
            return Task.FromResult(ODItem.FromLocalPath(path));
        }

        public Task<ODItem> CreateFolderAsync(ODItemReference parent, string folderName)
        {
            var path = Path.Combine(LocalPath(parent), folderName);
            Directory.CreateDirectory(path);
            return Task.FromResult(ODItem.FromLocalPath(path));
        }

        /// <summary>
        /// "/drive/special/approot:/a:/b:/" and "/drive/special/approot/a:/b" both give
        /// LocalFolder/approot/a/b. A special folder (approot) exists once it is asked for.
        /// </summary>
        static string LocalPath(ODItemReference item)
        {
            var path = item.Path ?? "";
            const string drive = "/drive/special/";
            bool special = path.StartsWith(drive);
            if (special)
                path = path.Substring(drive.Length);
            var parts = path.Replace(":", "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".."))
                throw new ArgumentException("Path leaves the drive: " + item.Path);
            if (special && parts.Length > 0)
                Directory.CreateDirectory(Path.Combine(LocalFolder, parts[0]));
            return Path.Combine(new[] { LocalFolder }.Concat(parts).ToArray());
        }
    }
}
