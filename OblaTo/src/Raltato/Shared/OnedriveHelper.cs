/*
 * Wraps OneDrive file and folder calls under the approot special folder, turning relative paths
 * into approot path strings before each call. Each public operation is an async void method that
 * reports through the callback it is given instead of returning a value. All of them go through
 * the Connection property, which has to be set first. The private path helpers differ in prefix,
 * in trailing slash and in whether separators become ':/' segments, and the public methods pick
 * among them by the shape of the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OneDrive;
using static SharpDepend.Manager;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace RaltaTo.Shared
{
    class OnedriveHelper
    {
        private ODItem _sourceItem;

        private ODConnection _connection;

        private bool _selected;
        private string clientId;
        private string clientSecret;

        /// <summary>
        /// Only stores the credentials and exposes them; no method here uses them to connect.
        /// </summary>
        public OnedriveHelper(string clientId, string clientSecret)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }

        /// <summary>
        /// Reference to the connection object to make API calls.
        /// </summary>
        public ODConnection Connection
        {
            get { return _connection; }
            set
            {
                if (value == _connection) return;
                _connection = value;
            }
        }


        /// <summary>
        /// True as soon as any connection object has been assigned; the connection itself is not
        /// checked.
        /// </summary>
        public bool IsAuthorizated
        {
            get { return Connection != null; }
        }

        public string ClientId
        {
            get { return clientId; }
        }

        public string ClientSecret
        {
            get { return clientSecret; }
        }

        /// <summary>
        /// Example: "Music\Songs" becomes Music/Songs/, then Music:/Songs:/, and is returned as
        /// /drive/special/approot:/Music:/Songs:/. An empty path yields only the prefix, and a null
        /// path throws.
        /// </summary>
        private string FixPath(string path)
        {
            if (path.Length > 0)
            {
                path = path.Replace("\\", "/");
                if (!path.EndsWith("/")) path += "/";
                if (path.StartsWith("./")) path = path.Substring(2);

                path = path.Replace("/", ":/");
            }

            return "/drive/special/approot:/" + path;
        }

        /// <summary>
        /// Same steps as FixPath, but with no colon after approot: "a/" gives
        /// /drive/special/approot/a:/, and an empty path gives /drive/special/approot/.
        /// </summary>
        private string FixPathForCreateFile(string path)
        {
            if (path.Length > 0)
            {
                path = path.Replace("\\", "/");
                if (!path.EndsWith("/")) path += "/";
                if (path.StartsWith("./")) path = path.Substring(2);

                path = path.Replace("/", ":/");
            }

            return "/drive/special/approot/" + path;
        }
        /// <summary>
        /// Produces the same string as FixPath; UploadFile uses it when the folder part is longer
        /// than two characters.
        /// </summary>
        private string FixPathForCreateFileOnSubFolders(string path)
        {
            if (path.Length > 0)
            {
                path = path.Replace("\\", "/");
                if (!path.EndsWith("/")) path += "/";
                if (path.StartsWith("./")) path = path.Substring(2);

                path = path.Replace("/", ":/");
            }

            return "/drive/special/approot:/" + path;
        }

        /// <summary>
        /// No trailing slash is added, so the last segment stays a file name: "a/b.txt" becomes
        /// /drive/special/approot:/a:/b.txt, and "./x.txt" becomes /drive/special/approot:/x.txt.
        /// </summary>
        private string FixPathForOpen(string path)
        {
            if (path.Length > 0)
            {
                path = path.Replace("\\", "/");
                if (path.StartsWith("./")) path = path.Substring(2);

                path = path.Replace("/", ":/");
            }

            return "/drive/special/approot:/" + path;
        }
        /// <summary>
        /// Keeps plain slashes between segments: "a/b/c.txt" becomes
        /// /drive/special/approot:/a/b/c.txt.
        /// </summary>
        private string FixPathForOpenSubFolders(string path)
        {
            if (path.Length > 0)
            {
                path = path.Replace("\\", "/");
                if (path.StartsWith("./")) path = path.Substring(2);
            }

            return "/drive/special/approot:/" + path;
        }

        /// <summary>
        /// Only entries that have a File facet are returned, and only their names. A failure of
        /// the service reaches the callback with Success false and no files.
        /// </summary>
        public async void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback)
        {
            // This runs before the try, so a null path throws out of this async void method and
            // the callback is never called.
            onedrivePath = FixPath(onedrivePath);
            var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath);
            // The reference's Path is replaced with the full converted string.
            path.Path = onedrivePath;

            ODItemCollection items;
            try
            {
                // Any failure here, a null Connection included, goes to the catch.
                items = await Connection.GetChildrenOfItemAsync(path, ChildrenRetrievalOptions.Default);
            }
            catch (Exception x)
            {
                callback(this, new ListFilesResult { Files = new string[0], Error = x, Success = false });
                return;
            }

            var result = new ListFilesResult();
            var paths = new List<string>();

            foreach (var item in items.Collection)
            {
                if (item.File != null)
                {
                    paths.Add(item.Name);
                }
            }
            result.Files = paths.ToArray();
            callback(this, result);
        }

        public async void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback)
        {
            onedrivePath = FixPath(onedrivePath);
            var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath);


            path.Path = onedrivePath;

            ODItemCollection items;
            try
            {
                items = await Connection.GetChildrenOfItemAsync(path, ChildrenRetrievalOptions.Default);
            }
            catch (Exception x)
            {
                callback(this, new ListFoldersResult { Folders = new string[0], Error = x, Success = false });
                return;
            }

            var result = new ListFoldersResult();
            var paths = new List<string>();

            foreach (var item in items.Collection)
            {
                if (item.Folder != null)
                {
                    // Folder names get a trailing slash, which sets them apart from file names and
                    // lets a caller append them to a path.
                    paths.Add(item.Name + "/");
                }
            }
            result.Folders = paths.ToArray();
            callback(this, result);
        }

        public async void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback)
        {
            try
            {
                // The count uses '/' before backslashes are converted. "a/b/c.txt" has three parts
                // and keeps plain slashes, while "a/b.txt" has two and gets ':/' segments. A path
                // with only backslashes counts as one part and so takes the ':/' form.
                if (onedrivePath.Split('/').Length > 2)
                {
                    onedrivePath = FixPathForOpenSubFolders(onedrivePath);
                }
                else
                {
                    onedrivePath = FixPathForOpen(onedrivePath);
                }
                 var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath);

                path.Path = onedrivePath;

                var item = await Connection.GetItemAsync(path, ItemRetrievalOptions.Default);
                // The stream goes to the callback without being disposed here, so the receiver
                // owns it.
                var stream = await item.GetContentStreamAsync(Connection, StreamDownloadOptions.Default);

                var result = new OpenFileResult { FileStream = stream };
                callback(this, result);
            }
            catch (Exception x)
            {
                // Every exception, including one from a null path or connection, ends here with
                // Success false and no stream.
                var result = new OpenFileResult { Error = x, Success = false };
                callback(this, result);
            }
        }

        public async void Exist(string onedrivePath, bool isDirectory, EventHandler<ExistResult> callback)
        {
            // Unlike in OpenFile, path handling runs outside the try, so a null path throws
            // instead of calling back.
            if (onedrivePath.Split('/').Length > 2)
            {
                onedrivePath = FixPathForOpenSubFolders(onedrivePath);
            }
            else
            {
                onedrivePath = FixPathForOpen(onedrivePath);
            }

            var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath);

            path.Path = onedrivePath;

            var callbackResult = new ExistResult();

            try
            {
                var item = await Connection.GetItemAsync(path, ItemRetrievalOptions.Default);

                // An item of the other kind counts as missing, so a folder checked as a file gives
                // false.
                if (isDirectory)
                {
                    callbackResult.Exist = item.Folder != null;
                }
                else
                {
                    callbackResult.Exist = item.File != null;
                }
            }
            catch (Exception)
            {
                // Every failure is reported as not existing, whether the item is absent or the
                // service fails.
                callbackResult.Exist = false;
            }

            callback(this, callbackResult);
        }

        public async void UploadFile(Stream localFile, string onedrivePath, EventHandler<UploadFileResult> callback)
        {

            // Example: "music\a\song.wav" splits into the name song.wav and the folder music/a/. A
            // path with no slash gives the whole path as the name and an empty folder.
            var currentPath = onedrivePath.Replace("\\", "/");
            var nameFile = currentPath.Substring(currentPath.LastIndexOf("/") + 1);
            var path = currentPath.Substring(0, currentPath.LastIndexOf("/") + 1);
            currentPath = FixPathForCreateFile(path);
            // Folders longer than two characters take the colon form, so music/a/ gives
            // /drive/special/approot:/music:/a:/. A folder of a/ gives /drive/special/approot/a:/,
            // and an empty folder gives /drive/special/approot/.
            if (path.Length > 2)
            {
                currentPath = FixPathForCreateFileOnSubFolders(path);
            }


            var path2 = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath);

            // The reference is created from the full path, but its Path is replaced by the parent
            // folder string; the file name is passed to the upload call separately.
            path2.Path = currentPath;


            ItemUploadOptions opts = ItemUploadOptions.Default;
            // An existing file with the same name is replaced rather than renamed or rejected.
            opts.NameConflict = NameConflictBehavior.Replace;
            // Rewinding needs a seekable stream. It runs outside the try, so a non-seekable stream
            // throws out of the method with no callback.
            localFile.Position = 0;
            try
            {
                var item = await Connection.PutNewFileToParentItemAsync(path2, nameFile, localFile, opts);
                callback(this, new UploadFileResult { Success = true });
            }
            catch (Exception)
            {
                // The exception is dropped; callers only learn that the upload failed.
                callback(this, new UploadFileResult { Success = false });
            }
        }

        public async void CreateFile(IOnedriveControl _this, string onedrivePath, EventHandler<CreateFileResult> callback)
        {
            // Nothing is sent to the service here. The parent path is only converted and checked,
            // and the OnedriveStream, built from the control and the original path, handles the
            // data. With no await in the body, the callback runs before this method returns.
            var currentPath = onedrivePath.Replace("\\", "/");
            var path = currentPath.Substring(0, currentPath.LastIndexOf("/") + 1);
            currentPath = FixPathForCreateFile(path);

            var path2 = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot");

            path2.Path = currentPath;

            // An invalid reference throws out of this async void method rather than reaching the
            // callback.
            if (!path2.IsValid())
            {
                throw new Exception(
                    "Must use a supported ODItemReference (ODItemFeference::IsValid() returns false)");
            }


            var onedriveStream = new OnedriveStream(_this, onedrivePath);
            var result = new CreateFileResult { Success = true, FileStream = onedriveStream };
            callback(this, result);
        }

        public async void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback)
        {

            // Example: "music\new\" becomes music/new, giving the folder name new and the parent
            // /drive/special/approot/music:/. An empty path throws at the index check before
            // anything else runs.
            onedrivePath = onedrivePath.Replace('\\', '/');

            //if ends with /, let's discard
            if (onedrivePath[onedrivePath.Length - 1] == '/')
            {
                onedrivePath = onedrivePath.Substring(0, onedrivePath.Length - 1);
            }
            var currentPath = onedrivePath.Replace("\\", "/");
            var folderName = currentPath.Substring(currentPath.LastIndexOf("/") + 1);
            var path = currentPath.Substring(0, currentPath.LastIndexOf("/") + 1);
            currentPath = FixPathForCreateFile(path);
            var path2 = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot");

            path2.Path = currentPath;

            if (!path2.IsValid())
            {
                throw new Exception(
                    "Must use a supported ODItemReference (ODItemFeference::IsValid() returns false)");
            }
           
            try
            {
                // The created item is not used; success is reported only when the await completes
                // without an exception.
                var item = await Connection.CreateFolderAsync(path2, folderName);
            }
            catch (Exception x)
            {
                callback(this, new CreateFolderResult { Error = x, Success = false });
                return;
            }
            var result = new CreateFolderResult { Success = true };
            callback(this, result);
        }
    }
}
