/*
 * Keeps the set of root folders shown in the library, saves them to storage and mirrors each
 * change to the host GUI's library interface. Roots come in through AddPath, called from
 * LoadStorage on a background thread or from AddFile. They are written to storage unless a load is
 * running. Search walks the roots on disk and swaps the shown items for the matches. Expand on a
 * FileItem comes back through ExpandItem, and downloading messages are kept by key and shown as
 * one text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.Storage;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;

namespace ValraVo
{
    public class LibraryManager : StorageableInstance
    {
        IValraVoApplication mApplication;
        List<FileItem> mPaths;
        List<FileItem> mSearchedPaths;
        /// <summary>
        /// Set while LoadStorage adds the saved paths, so AddPath does not store them a second
        /// time.
        /// </summary>
        bool mStorageLock;
        /// <summary>
        /// False until a non-empty search has hidden the root items; it tells later searches that
        /// the roots are already gone from the GUI.
        /// </summary>
        bool mIsNotFirstSearching;
        string mLastSearchText;
        FileItem mPathExistHelpInstance;
        StringBuilder mDownloadingLibraryMessagesReady = new StringBuilder();
        Dictionary<object, string> mDownloadingLibraryMessages = new Dictionary<object, string>();
        readonly string[] NEW_LINE_SPLIT = new string[] { Environment.NewLine };

        public ReadOnlyCollection<FileItem> Paths { get; private set; }

        public LibraryManager(IValraVoApplication application, CustomNode storageRoot)
            : base(storageRoot)
        {
            mApplication = application;
            mPaths = new List<FileItem>(32);
            Paths = new ReadOnlyCollection<FileItem>(mPaths);
            mLastSearchText = string.Empty;
            mSearchedPaths = new List<FileItem>(64);
        }

        public void Search(string text)
        {
            // A repeat of the last text does nothing. mLastSearchText starts empty, so an empty
            // search right after construction returns here.
            if (mLastSearchText == text || (mLastSearchText != null && mLastSearchText.Equals(text)))
                return;

            // The matches of the previous search are taken off the GUI first, whatever the new
            // text is.
            if (mSearchedPaths.Count > 0)
            {
                foreach (var item in mSearchedPaths)
                    mApplication.Core.ZSController.HostApplication.LibraryInterface.OnRemoveItem(item, null);
                mSearchedPaths.Clear();
            }

            if (text != null && text.Length > 0)
            {
                foreach (var file in Paths)
                    IterateSearch(file, text, mSearchedPaths);

                // Only the first search after the roots were shown removes them, walking from the
                // end. Example: searching "a" then "ab" removes the roots once, then swaps the "a"
                // matches for the "ab" matches.
                if (!mIsNotFirstSearching)
                    for (int i = Paths.Count - 1; i >= 0; i--)
                        mApplication.Core.ZSController.HostApplication.LibraryInterface.OnRemoveItem(Paths[i], null);

                foreach (var item in mSearchedPaths)
                    mApplication.Core.ZSController.HostApplication.LibraryInterface.OnAddItem(item, null);

                mIsNotFirstSearching = true;
            }
            else
            {
                // Empty or null text shows the roots again and resets the flag, so the next search
                // hides them once more.
                mIsNotFirstSearching = false;
                foreach (var file in Paths)
                    mApplication.Core.ZSController.HostApplication.LibraryInterface.OnAddItem(file, null);
            }

            mLastSearchText = text;
        }

        internal void BeginDownloadingLibrary(string key, string description)
        {
            // Both methods change the message table through InvokeNowOrLater; Add throws if the
            // same key is begun twice before it ends.
            mApplication.Core.ZSController.InvokeNowOrLater(new Action(() =>
            {
                mDownloadingLibraryMessages.Add(key, description);
                UpdateDownloadingDesciptionToGui();
            }));
        }

        internal void EndDownloadingLibrary(string key)
        {
            mApplication.Core.ZSController.InvokeNowOrLater(new Action(() =>
            {
                mDownloadingLibraryMessages.Remove(key);
                UpdateDownloadingDesciptionToGui();
            }));
        }

        /// <summary>
        /// Joins all descriptions one per line, then splits them again without empty lines. With
        /// two or more lines the text becomes a count: keys holding "A" and "B" give "2 products is
        /// downloading.". A single description is shown as is, with its line ending, and none gives
        /// an empty text.
        /// </summary>
        void UpdateDownloadingDesciptionToGui()
        {
            foreach (var message in mDownloadingLibraryMessages)
                mDownloadingLibraryMessagesReady.AppendLine(message.Value);

            string result = mDownloadingLibraryMessagesReady.ToString();
            // The builder is a shared buffer and is emptied at once so the next call starts fresh.
            mDownloadingLibraryMessagesReady.Clear();
            string[] resultSplitted = result.Split(NEW_LINE_SPLIT, StringSplitOptions.RemoveEmptyEntries);

            if (resultSplitted.Length > 1)
                result = resultSplitted.Length + " products is downloading.";

            mApplication.Core.ZSController.HostApplication.LibraryInterface.OnDownloadingDescriptions(result);
        }

        /// <summary>
        /// Depth-first walk that re-reads each folder from disk. The match is a case-sensitive
        /// substring test on the name, and a matching folder is still searched inside.
        /// </summary>
        private void IterateSearch(FileItem path, string text, List<FileItem> results)
        {
            foreach (var i in path.Children)
            {
                if (i.Filename.Contains(text))
                    results.Add(i);
                if (i.IsFolder)
                    IterateSearch(i, text, results);
            }

        }

        /// <summary>
        /// Checks only the root folders, by exact string equality; a folder inside a root counts as
        /// absent.
        /// </summary>
        public bool PathExist(string path)
        {
            if (mPathExistHelpInstance == null)
                mPathExistHelpInstance = new FileItem(path, null, this);
            else
                mPathExistHelpInstance.Path = path;

            foreach (var i in mPaths)
                if (i.Path.Equals(path))
                    return true;


            return false;
        }

        public void AddPath(string path)
        {
            // Throws on null or on a path that is not an existing folder; a path already added as
            // a root is ignored.
            if (path == null)
                throw new ArgumentNullException("path");

            if (!FileManager.PathExist(path, true))
                throw new ArgumentException(string.Format("'{0}' do not exist.", path));

            if (PathExist(path))
                return;

            if (!FileManager.PathExist(path, true))
                throw new Exception("'" + path + "' do not exist physically on disk. Can not add file to it.");

            var fileItem = new FileItem(path, null, this);
            if (mPaths.Contains(fileItem))
                throw new ArgumentException(string.Format("'{0}' already added.", path));

            mPaths.Add(fileItem);

            // During LoadStorage the lock is set, so paths that came from storage are not written
            // back.
            if (!mStorageLock)
                Storage.AddProperty("Path", fileItem.Path);


            // The GUI is told later through InvokeNowOrLater, since AddPath is also called from
            // LoadStorage's background thread.
            mApplication.Core.ZSController.InvokeNowOrLater(new Action(() => mApplication.Core.ZSController.HostApplication.LibraryInterface.OnAddItem(fileItem, null)));
        }

        public void RemovePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            // Throws below if no root has exactly this path string.
            FileItem file = mPaths.Find(item => item.Path.Equals(path));

            if (file == null)
                throw new ArgumentException(string.Format("'{0}' is not added.", path));


            if (!mPaths.Remove(file))
                throw new PrireNexHostException("RemovePath FileItem instance error.");

            // The stored paths are rewritten from what remains in mPaths instead of removing one
            // entry.
            if (!mStorageLock)
            {
                Storage.RemoveProperty("Path");
                foreach (var item in mPaths)
                    Storage.AddProperty("Path", item.Path);
            }

            // Unlike AddPath, the GUI is told directly on the calling thread.
            mApplication.Core.ZSController.HostApplication.LibraryInterface.OnRemoveItem(file, null);
            file = null;
        }

        /// <summary>
        /// Called from FileItem.Expand only when the value changes. Children are listed from disk
        /// again here. Each child is added or removed with this node as its parent, and the
        /// expanded state is reported after them.
        /// </summary>
        internal void ExpandItem(FileItem fileItem, bool value)
        {

            if (value)
            {
                foreach (var child in fileItem.Children)
                    mApplication.Core.ZSController.HostApplication.LibraryInterface.OnAddItem(child, fileItem);

                mApplication.Core.ZSController.HostApplication.LibraryInterface.OnItemExpandedChanged(fileItem, true);
            }
            else
            {
                foreach (var child in fileItem.Children)
                    mApplication.Core.ZSController.HostApplication.LibraryInterface.OnRemoveItem(child, fileItem);

                mApplication.Core.ZSController.HostApplication.LibraryInterface.OnItemExpandedChanged(fileItem, false);
            }
        }

        /// <summary>
        /// Runs on a background thread. A saved folder that no longer exists is skipped and kept in
        /// storage. Default folders are added only when no saved folder was added.
        /// The lock is off by then, so the defaults are saved to storage.
        /// </summary>
        public override void LoadStorage()
        {
            ThreadManager.RunThread("Loading library", new Action(() =>
            {
                // Saved paths are added without storing them again. Folders gone from disk are
                // skipped but stay in storage, since nothing is rewritten.
                mStorageLock = true;

                foreach (var path in Storage.Properties)
                    if (FileManager.PathExist(path.Value, true))
                        AddPath(path.Value);

                mStorageLock = false;

                if (mPaths.Count == 0)
                {
                    AddPath(mApplication.GetNativeDocumentPath("Recorded/"));
                    AddPath(mApplication.GetNativeDocumentPath("DefaultLibrary/"));
                }
            }));
        }

        public void AddFile(ContentFile contentFile, string path)
        {
            if (contentFile == null)
                throw new ArgumentNullException("contentFile");

            if (path == null)
                throw new ArgumentNullException("path");

            // The target folder becomes a root when it is not one yet; AddPath throws if it does
            // not exist.
            if (!PathExist(path))
                AddPath(path);

            using (Stream stream = contentFile.GetStream())
            {
                // Plain concatenation, so path must end with a separator: "Recorded/" and
                // "take.wav" give "Recorded/take.wav".
                var targetFileName = path + contentFile.FilenameWithExtension;
                FileManager.CopyFile(stream, targetFileName);
            }
        }
    }
}
