/*
 * Keeps an ordered list of file-system places and a current one, and forwards each file operation
 * to that current place. Places are added with AddPlugin or AddDefaultPlugin and chosen with one
 * of the Set…Device methods. Every forwarding method dereferences CurrentDevice, so one of the
 * Set…Device methods must run before any file call; until then CurrentDevice is null and the call
 * throws NullReferenceException. The manager does not check for duplicates, so the same place can
 * be added twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using SharpDepend;

namespace RaltaTo.Core.Storage.FileSystemStorage
{
    /// <summary>
    /// Holds the places albums can be opened from and saved to, and runs file operations on the
    /// current one.
    /// </summary>
    public class FileSystemManager : IFileManagerManager
    {
        /// <summary>
        /// Kept in the order of adding, since SetFirstPluginDevice takes index 0. It never holds
        /// null, because AddPlugin rejects null.
        /// </summary>
        List<FileSystemPluginBase> mPlugins = new List<FileSystemPluginBase>();
        /// <summary>
        /// Null until AddDefaultPlugin runs. With no default, SetDefaultPluginDevice passes null,
        /// which the list never contains, so it throws ArgumentException.
        /// </summary>
        FileSystemPluginBase mDefaultPlugin;

        public FileSystemManager()
        {
            // A read-only view over the same list, not a copy, so places added later show up
            // through Plugins.
            Plugins = new ReadOnlyCollection<FileSystemPluginBase>(mPlugins);
        }

        public ReadOnlyCollection<FileSystemPluginBase> Plugins { get; private set; }

        public FileSystemPluginBase CurrentDevice { get; private set; }

        /// <summary>
        /// The device that was current before the last change of device; the current one when it
        /// never changed.
        /// </summary>
        public FileSystemPluginBase PreviousDevice { get; private set; }

        /// <summary>
        /// Adds the device SetDefaultPluginDevice goes back to, the local one.
        /// </summary>
        public void AddDefaultPlugin(FileSystemPluginBase plugin)
        {
            AddPlugin(plugin);
            // Set after AddPlugin, so a null plugin throws before it could become the default.
            mDefaultPlugin = plugin;
        }

        public void AddPlugin(FileSystemPluginBase plugin)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }
            mPlugins.Add(plugin);
        }

        public void SetFirstPluginDevice()
        {
            // Throws ArgumentOutOfRangeException when no place has been added.
            SetPluginDevice(mPlugins[0]);
        }

        public void SetDefaultPluginDevice()
        {
            SetPluginDevice(mDefaultPlugin);
        }

        public void SetPluginDevice(FileSystemPluginBase plugin)
        {
            if (!mPlugins.Contains(plugin))
            {
                throw new ArgumentException("The file system is not added.", "plugin");
            }
            // On the first call CurrentDevice is null, so both properties become the new place.
            // For example, setting A then B gives Previous A and Current B, and setting B again
            // gives Previous B.
            PreviousDevice = CurrentDevice ?? plugin;
            CurrentDevice = plugin;
        }

        public bool PathExist(string path, bool directory = false)
        {
            return CurrentDevice.PathExist(path, directory);
        }

        public void CreateFolder(string path)
        {
            CurrentDevice.CreateFolder(path);
        }

        public Stream CreateFile(string path)
        {
            return CurrentDevice.CreateFile(path);
        }

        public Stream OpenFile(string path)
        {
            return CurrentDevice.OpenFile(path);
        }

        public string[] ListFiles(string folderPath)
        {
            return CurrentDevice.ListFiles(folderPath);
        }

        public string[] ListFolders(string folderPath)
        {
            return CurrentDevice.ListFolders(folderPath);
        }

        public void CopyFile(Stream stream, string destinationPath)
        {
            CurrentDevice.CopyFile(stream, destinationPath);
        }

        public void MoveFile(string sourcePath, string destinationPath)
        {
            CurrentDevice.MoveFile(sourcePath, destinationPath);
        }

        public void DeleteFile(string filePath)
        {
            CurrentDevice.DeleteFile(filePath);
        }

        public void DeleteFolder(string folderPath)
        {
            CurrentDevice.DeleteFolder(folderPath);
        }

        public string[] GetDrives(SharpDepend.DriveType driveType)
        {
            return CurrentDevice.GetDrives(driveType);
        }
    }
}
