using System;
using System.IO;
using SharpDepend;

namespace RaltaTo.Core.Storage.FileSystemStorage
{
    /// <summary>
    /// A place albums are opened from and saved to, such as the local disk or a cloud drive, with
    /// the file operations and the open and save dialogs of that place.
    /// </summary>
    public abstract class FileSystemPluginBase : IFileManagerManager, IDisposable
    {
        protected FileSystemPluginBase(FileSystemManager pluginOwner)
        {
            PluginOwner = pluginOwner;
        }

        public FileSystemManager PluginOwner { get; private set; }

        /// <summary>
        /// Menu texts for opening from and saving to this place.
        /// </summary>
        public abstract object DisplayLoad { get; }
        public abstract object DisplaySave { get; }

        public abstract bool PathExist(string path, bool directory = false);
        public abstract void CreateFolder(string path);
        public abstract Stream CreateFile(string path);
        public abstract Stream OpenFile(string path);
        public abstract string[] ListFiles(string folderPath);
        public abstract string[] ListFolders(string folderPath);
        public abstract void CopyFile(Stream stream, string destinationPath);
        public abstract void MoveFile(string sourcePath, string destinationPath);
        public abstract void DeleteFile(string filePath);
        public abstract void DeleteFolder(string folderPath);
        public abstract string[] GetDrives(SharpDepend.DriveType driveType);
        public abstract void Dispose();

        /// <summary>
        /// Shows the platform's file dialog unless the place has one of its own.
        /// </summary>
        public virtual void ShowOpenFileDialog(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback callback, object parameter = null)
        {
            Manager.DialogManager.OpenFile(title, extensions, defaultPath, callback, parameter);
        }

        public virtual void ShowSaveFileDialog(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback callback, object parameter = null)
        {
            Manager.DialogManager.SaveFile(title, extensions, defaultPath, callback, parameter);
        }
    }
}
