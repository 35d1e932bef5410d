/*
 * Maps the file manager interface onto System.IO calls. The listing methods return an empty array
 * on any exception, while the other methods let System.IO exceptions reach the caller.
 */
using System;
using System.IO;


namespace SharpDepend.Android
{
    internal class FileManager : IFileManagerManager
    {
        #region IFileManagerManager Members

        public bool PathExist(string path, bool directory)
        {
            if (directory)
                return Directory.Exists(path);
            else
                return File.Exists(path);
        }

        public void CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
        }

        public Stream CreateFile(string path)
        {
            // File.Create overwrites an existing file, and the caller owns the returned stream.
            return File.Create(path);
        }

        public Stream OpenFile(string path)
        {
            // FileMode.Open throws if the file does not exist; access defaults to read-write.
            return File.Open(path, FileMode.Open);
        }

        /// <summary>
        /// One shared empty array, returned by both listing methods on failure.
        /// </summary>
        string[] EmptyStringArray = new string[0];
        public string[] ListFiles(string folderPath)
        {
            try
            {
                return Directory.GetFiles(folderPath);
            }
            catch (Exception)
            {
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

        /// <summary>
        /// Copies from the stream's current position to its end in 1024-byte chunks. The
        /// destination is closed when done; the source stream is left open for the caller.
        /// </summary>
        public void CopyFile(Stream stream, string destinationPath)
        {
            using (var outputFile = CreateFile(destinationPath))
            {
                byte[] buffer = new byte[1024];
                int i;
                while ((i = stream.Read(buffer, 0, 1024)) > 0)
                {
                    outputFile.Write(buffer, 0, i);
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
            // Without the recursive flag this throws if the folder is not empty.
            Directory.Delete(folderPath);
        }

        public string[] GetDrives(DriveType driveType)
        {
            // Always returns an empty array, whatever driveType is.
            return new string[0];
        }

        #endregion
    }
}
