/*
 * Adapts the local file system to the program's file system plugin base by forwarding each
 * override, with its arguments unchanged, to the platform file manager from SharpDepend's Manager
 * and returning that call's result. The plugin keeps no state of its own, so it adds no checks,
 * caching or path rewriting. Errors and edge cases are whatever the platform manager does with
 * them.
 */
using System.IO;
using SharpDepend;

namespace RaltaTo.Core.Storage.FileSystemStorage.BuiltInPlugins
{
    /// <summary>
    /// The local file system: hands every operation to SharpDepend's file manager of the platform.
    /// </summary>
    public class SharpDependFileManagerPlugin : FileSystemPluginBase
    {
        /// <summary>
        /// Only hands the owner to the base class; the plugin stores nothing itself.
        /// </summary>
        public SharpDependFileManagerPlugin(FileSystemManager pluginOwner)
            : base(pluginOwner)
        {
        }

        /// <summary>
        /// The load and save labels are plain strings typed as object.
        /// </summary>
        public override object DisplayLoad
        {
            get { return "Open from device"; }
        }

        public override object DisplaySave
        {
            get { return "Save on device"; }
        }

        /// <summary>
        /// The directory flag defaults to false and is passed on as given, so checking a folder
        /// needs true.
        /// </summary>
        public override bool PathExist(string path, bool directory = false)
        {
            return Manager.FileManager.PathExist(path, directory);
        }

        public override void CreateFolder(string path)
        {
            Manager.FileManager.CreateFolder(path);
        }

        /// <summary>
        /// The returned stream comes straight from the platform, and the caller disposes it.
        /// </summary>
        public override Stream CreateFile(string path)
        {
            return Manager.FileManager.CreateFile(path);
        }

        public override Stream OpenFile(string path)
        {
            return Manager.FileManager.OpenFile(path);
        }

        public override string[] ListFiles(string folderPath)
        {
            return Manager.FileManager.ListFiles(folderPath);
        }

        public override string[] ListFolders(string folderPath)
        {
            return Manager.FileManager.ListFolders(folderPath);
        }

        public override void CopyFile(Stream stream, string destinationPath)
        {
            Manager.FileManager.CopyFile(stream, destinationPath);
        }

        public override void MoveFile(string sourcePath, string destinationPath)
        {
            Manager.FileManager.MoveFile(sourcePath, destinationPath);
        }

        public override void DeleteFile(string filePath)
        {
            Manager.FileManager.DeleteFile(filePath);
        }

        public override void DeleteFolder(string folderPath)
        {
            Manager.FileManager.DeleteFolder(folderPath);
        }

        /// <summary>
        /// The drive type filter is passed on without change.
        /// </summary>
        public override string[] GetDrives(SharpDepend.DriveType driveType)
        {
            return Manager.FileManager.GetDrives(driveType);
        }

        /// <summary>
        /// The platform's file manager lives on; nothing to release.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
