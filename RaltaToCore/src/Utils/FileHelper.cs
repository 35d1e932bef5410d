/*
 * Decides whether two paths hold equal content. It reads both files through Manager.FileManager in
 * 4096-byte chunks and stops at the first difference in length or bytes.
 */
using System.IO;
using SharpDepend;

namespace RaltaTo.Core.Utils
{
    public static class FileHelper
    {
        /// <summary>
        /// True when both paths name the same file or two files with the same bytes, read with the
        /// platform's file manager. A path with no file gives false.
        /// </summary>
        public static bool FileEqual(string pathA, string pathB)
        {
            // This is an ordinal string comparison. Equal strings return true before any existence
            // check, so the same missing path compares as equal.
            if (pathA == pathB)
            {
                return true;
            }
            if (!Manager.FileManager.PathExist(pathA) || !Manager.FileManager.PathExist(pathB))
            {
                return false;
            }

            using (Stream a = Manager.FileManager.OpenFile(pathA))
            using (Stream b = Manager.FileManager.OpenFile(pathB))
            {
                // Stream lengths are checked first, so files of different sizes are rejected
                // without reading them.
                if (a.Length != b.Length)
                {
                    return false;
                }
                var bufferA = new byte[4096];
                var bufferB = new byte[4096];
                int read;
                while ((read = a.Read(bufferA, 0, bufferA.Length)) > 0)
                {
                    int readB = 0;
                    // Read may return fewer bytes than requested, so b is read until it matches
                    // a's chunk. For example, if a gives 4096 and b returns 1000 and then 3096,
                    // the loop fills bufferB to 4096 before comparing.
                    while (readB < read)
                    {
                        int n = b.Read(bufferB, readB, read - readB);
                        // b ended before a even though the lengths matched, so the files are
                        // treated as different.
                        if (n == 0)
                        {
                            return false;
                        }
                        readB += n;
                    }
                    for (int i = 0; i < read; i++)
                    {
                        if (bufferA[i] != bufferB[i])
                        {
                            return false;
                        }
                    }
                }
                // Reached only when a is exhausted and every chunk matched byte for byte.
                return true;
            }
        }
    }
}
