/*
 * Wraps System.IO for the file interface: existence checks, creating, opening, copying, moving and
 * deleting files and folders, and listing drives. The two listing methods swallow any exception
 * and return a shared empty array. Every other method lets IO exceptions reach the caller.
 * CopyFile creates its target through CreateFile, so it inherits that method's truncating
 * behaviour.
 */
using System;
using System.IO;

namespace SharpDepend.WPF
{
    internal class FileManager : IFileManagerManager
    {
        /// <summary>
        /// Returned by both listing methods on failure, so callers always get a non-null array.
        /// </summary>
        private string[] EmptyStringArray = new string[0];

        public bool PathExist(string path, bool directory)
        {
            // The flag picks the check, so a path to a file asked about as a directory yields
            // false.
            if (directory)
                return Directory.Exists(path);
            return File.Exists(path);
        }

        public void CreateFolder(string path)
        {
            // Also creates any missing parent folders, and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(path);
        }

        public Stream CreateFile(string path)
        {
            // Overwrites any existing file; the caller owns the returned stream and must dispose
            // it.
            return File.Create(path);
        }

        public Stream OpenFile(string path)
        {
            // Throws if the file does not exist; this File.Open overload opens for reading and
            // writing.
            return File.Open(path, FileMode.Open);
        }

        public string[] ListFiles(string folderPath)
        {
            try
            {
                return Directory.GetFiles(folderPath);
            }
            catch (Exception)
            {
                // A missing folder or denied access gives the same empty result as an empty
                // folder.
                return EmptyStringArray;
            }
        }

        public string[] ListFolders(string folderPath)
        {
            try
            {
                return Directory.GetDirectories(folderPath);
            }
            catch (Exception)
            {
                return EmptyStringArray;
            }
        }

        public void CopyFile(Stream stream, string destinationPath)
        {
            // The target is created or truncated and disposed by the using block; the source
            // stream is read from its current position and left open.
            using (Stream destinationStream = CreateFile(destinationPath))
            {
                byte[] buffer = new byte[1024];
                // Seeding with 1024 makes the loop run at least once; it stops after Read returns
                // 0 at end of stream.
                int read = 1024;
                while (read > 0)
                {
                    read = stream.Read(buffer, 0, 1024);
                    destinationStream.Write(buffer, 0, read);
                }
            }
        }

        public void MoveFile(string sourcePath, string destinationPath)
        {
            File.Move(sourcePath, destinationPath);
        }

        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public void DeleteFolder(string folderPath)
        {
            // Without the recursive flag this throws if the folder still has files or subfolders.
            Directory.Delete(folderPath);
        }

        public string[] GetDrives(DriveType driveType)
        {
            switch (driveType)
            {
                // All and Local both return every logical drive root, such as "C:\"; Cloud returns
                // none, and any other value throws.
                case DriveType.All:
                    return Directory.GetLogicalDrives();
                case DriveType.Cloud:
                    return new string[0];
                case DriveType.Local:
                    return Directory.GetLogicalDrives();
                default:
                    throw new NotImplementedException(driveType.ToString());
            }
        }
    }
}
