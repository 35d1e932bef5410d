/*
 * Callback-based OneDrive access. No operation returns its result directly; each one passes a
 * typed result to the EventHandler it was given. Most calls take a OneDrive path. UploadFile also
 * takes a local Stream, and Exist takes a flag saying whether the path is a directory. OnConnected
 * and IsAuthorizated expose the connection state.
 */
using System;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public interface IOnedriveControl
    {
        event EventHandler OnConnected;

        void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback);
        void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback);
        void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback);
        void UploadFile(System.IO.Stream localFile, string onedrivePath,
            EventHandler<UploadFileResult> callback);
        void CreateFile(string onedrivePath, EventHandler<CreateFileResult> callback);
        void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback);
        void Exist(string path, bool isDirectory, EventHandler<ExistResult> callback);
        
        bool IsAuthorizated { get; }
    }
}
