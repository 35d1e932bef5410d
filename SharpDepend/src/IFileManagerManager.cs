/*
 * File and folder operations on paths, with streams returned for created and opened files;
 * CopyFile writes from a stream to a destination path, PathExist checks files unless directory is
 * set, and GetDrives filters by DriveType.
 */
using System.IO;

namespace SharpDepend
{
    public interface IFileManagerManager
    {
        bool PathExist(string path, bool directory = false);
        void CreateFolder(string path);
        Stream CreateFile(string path);
        Stream OpenFile(string path);
        string[] ListFiles(string folderPath);
        string[] ListFolders(string folderPath);
        void CopyFile(Stream stream, string destinationPath);
        void MoveFile(string sourcePath, string destinationPath);
        void DeleteFile(string filePath);
        void DeleteFolder(string folderPath);
        string[] GetDrives(DriveType driveType);
    }
}
