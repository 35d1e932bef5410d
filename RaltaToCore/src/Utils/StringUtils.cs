using System;
using System.Text;

namespace RaltaTo.Core.Utils
{
    /// <summary>
    /// Path and text helpers. Paths use '/' as separator; FixPath turns '\' into '/'.
    /// </summary>
    public static class StringUtils
    {
        static readonly char[] sInvalidFilenameChars = { ':', '*', '?', '"', '<', '>', '|' };
        static readonly Random sRandom = new Random();

        /// <summary>
        /// Last path segment, extension included: "/music/my.zssln" gives "my.zssln".
        /// </summary>
        public static string GetFilenameOrFolderNameFromFullPath(this string path)
        {
            path = FixPath(path).TrimEnd('/');
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Last path segment without its extension: "/music/my.zssln" gives "my".
        /// </summary>
        public static string GetFilenameFromFullPath(this string path)
        {
            string name = GetFilenameOrFolderNameFromFullPath(path);
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// Extension without the dot: "/music/my.zssln" gives "zssln"; no extension gives "".
        /// </summary>
        public static string GetFilenameExtensionFromFullPath(this string path)
        {
            string name = GetFilenameOrFolderNameFromFullPath(path);
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(dot + 1) : string.Empty;
        }

        /// <summary>
        /// Folder of the path without a trailing '/': "/music/my.zssln" gives "/music". A path
        /// without folder gives "".
        /// </summary>
        public static string GetPathFromFullPath(this string path)
        {
            path = FixPath(path).TrimEnd('/');
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(0, slash) : string.Empty;
        }

        public static string FixPath(this string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// False for an empty name and for names with characters that file systems refuse.
        /// </summary>
        public static bool ValidFilename(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename) || filename.IndexOfAny(sInvalidFilenameChars) != -1)
            {
                return false;
            }

            foreach (char c in filename)
            {
                if (char.IsControl(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Random letters and digits.
        /// </summary>
        public static string GetRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var result = new StringBuilder(length);
            lock (sRandom)
            {
                for (int i = 0; i < length; i++)
                {
                    result.Append(chars[sRandom.Next(chars.Length)]);
                }
            }
            return result.ToString();
        }

        public static string ToString(char c)
        {
            return c.ToString();
        }

        public static string ToString(int value)
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the parts as they stand; the order is not used.
        /// </summary>
        public static string Unify(string[] parts, int[] order)
        {
            return string.Concat(parts);
        }
    }
}
