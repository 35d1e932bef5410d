/*
 * Helpers for file work through FileManager: creating folders, writing default files from embedded
 * resources, copying streams to files, finding a free file name, and packing or unpacking zip
 * archives with SharpCompress. UnpackZip uses CreateFolderIfNotExist and CopyStreamToFilePath, and
 * it holds each entry in memory before writing it out. GetUniqueFilename shares one static name
 * corrector across calls and clears it at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SharpDepend.Manager;
using System.IO;
using RaltaTo.Core.Utils;
using SharpCompress.Writers;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace ValraVo.Utils
{
    public static class FileUtils
    {
        static RaltaTo.Core.Utils.UniqueNameCorrector sCorrector = new RaltaTo.Core.Utils.UniqueNameCorrector();
        public static void CreateFolderIfNotExist(string path)
        {
            if (!FileManager.PathExist(path, true))
            {
                FileManager.CreateFolder(path);
            }
        }
        /// <summary>
        /// 共通のファイルが存在しなければリソースからデフォルトファイルを書き込む
        /// </summary>
        public static void CopyResourceFileIfNotExist(string filePath, string resourcePath)
        {
            if (!FileManager.PathExist(filePath, false))
            {
                using (Stream fStream = FileManager.CreateFile(filePath))
                {
                    using (Stream rStream = Resources.EmbeddedResources.GetResource(resourcePath))
                    {
                        // The whole resource goes into one buffer sized from the stream's Length,
                        // so the resource stream must report its length.
                        byte[] bytes = new byte[rStream.Length];
                        rStream.Read(bytes, 0, bytes.Length);
                        fStream.SetLength(bytes.Length);
                        fStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        public static void CopyStreamToFilePath(string filePath, Stream fromStream)
        {
            using (Stream toStream = FileManager.CreateFile(filePath))
            {
                // Rewinds first so the whole source is copied from any position. UnpackZip relies
                // on this, because it passes a MemoryStream left at its end after the entry was
                // written into it.
                fromStream.Position = 0;
                byte[] bytes = new byte[fromStream.Length];
                fromStream.Read(bytes, 0, bytes.Length);
                toStream.SetLength(bytes.Length);
                toStream.Write(bytes, 0, bytes.Length);
            }
        }

        public static string GetUniqueFilename(string filePath)
        {
            sCorrector.Clear();
            // On each pass, the text before the first '.' goes to the corrector, and the new stem
            // it returns is joined back to the part after that dot. The loop repeats until no file
            // exists at that path. A path that is already free comes back unchanged.
            while (FileManager.PathExist(filePath, false))
            {
                string[] splitted = filePath.Split('.');
                sCorrector.AddName(splitted[0]);
                filePath = sCorrector.GetUniqueName(splitted[0]) + "." + splitted[1];
            }
            return filePath;
        }

        public static void PackZip(Stream stream, List<string> files)
        {
            using (IWriter writer = WriterFactory.Open(stream, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
            {
                foreach (string file in files)
                {
                    // Only the file's own name becomes the entry key, so the archive has no folder
                    // structure.
                    string peekFileName = RaltaTo.Core.Utils.StringUtils.GetFilenameOrFolderNameFromFullPath(file);
                    using (Stream fileStream = FileManager.OpenFile(file))
                    {
                        writer.Write(peekFileName, fileStream);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the path one segment at a time and treats '\' like '/'. A name goes one level
        /// down, "." and empty parts are ignored, and ".." goes one level up. Returns false as soon
        /// as the depth drops below the start. Example: "a/../../b" goes 1, 0, -1 and fails, while
        /// "a/./b/../c" ends at depth 2 and passes.
        /// </summary>
        private static bool StaysInsideFolder(string entryPath)
        {
            int depth = 0;
            foreach (string part in entryPath.Replace('\\', '/').Split('/'))
            {
                if (part == "..")
                {
                    depth--;
                    if (depth < 0)
                    {
                        return false;
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    depth++;
                }
            }
            return true;
        }

        public static void UnpackZip(Stream stream, string toPath)
        {
            // LeaveStreamOpen leaves the caller's stream open after reading.
            stream.Position = 0;
            IReader reader = SharpCompress.Readers.ReaderFactory.Open(stream, new ReaderOptions { LeaveStreamOpen = true });
            while (reader.MoveToNextEntry())
            {
                IEntry entry = reader.Entry;
                string peekFileName = entry.Key;
                if (!entry.IsDirectory && StaysInsideFolder(peekFileName))
                {
                    // toPath is joined to the key as plain text, so toPath needs its own trailing
                    // '/'.
                    string temporalPath = toPath + peekFileName;
                    string[] folders = RaltaTo.Core.Utils.StringUtils.GetPathFromFullPath(temporalPath).Split('/');
                    string tempPath = string.Empty;
                    // Creates each folder level in turn by growing the prefix one segment at a
                    // time, for example "out/", then "out/a/", then "out/a/b/".
                    foreach (string folder in folders)
                    {
                        tempPath += folder + "/";
                        CreateFolderIfNotExist(tempPath);
                    }
                    // Files that already exist are left untouched.
                    if (!FileManager.PathExist(temporalPath, false))
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            reader.WriteEntryTo(memStream);
                            CopyStreamToFilePath(temporalPath, memStream);
                        }
                    }
                }
            }
        }
    }

}
