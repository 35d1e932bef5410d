/*
 * Reads files compiled into the executing assembly as manifest resources. A slash or backslash
 * path is turned into a dotted manifest name under a fixed prefix.
 */
using System;
using System.IO;
using System.Reflection;

namespace ValraVo.Resources
{
    public static class EmbeddedResources
    {
        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="path">Path.</param>
        public static Stream GetResource(string path)
        {
            // This overload always throws on a missing resource, never returning null.
            return GetResource(path, true);
        }

        public static Stream GetResource(string path, bool throwable)
        {
            Assembly mainAssembly = Assembly.GetExecutingAssembly();
            string[] resource = mainAssembly.GetManifestResourceNames();
            // Builds the manifest name from the path. For example, "Sounds/kick.wav" becomes
            // "ValraVo.Resources.Sounds.kick.wav". The match is case-sensitive.
            string intPath = GetResourceID(path);

            Stream stream = mainAssembly.GetManifestResourceStream(intPath);

            // With throwable false, a missing resource comes back as null, so the caller must
            // check it.
            if (throwable && stream == null)
            {
                throw new FileNotFoundException(path + " not found. Sure file is embedded? Lower and upper case is important.");
            }

            return stream;
        }

        public static string[] GetAllEmbeddedResourcesInfo()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceNames();
        }

        /// <summary>
        /// Reads names from the assembly that defines the given type, which can differ from the
        /// executing assembly.
        /// </summary>
        public static string[] GetAllEmbeddedResourcesInfo(Type assemblyObject)
        {
            return assemblyObject.Assembly.GetManifestResourceNames();
        }

        public static string GetResourceID(string path)
        {
            // Only separators are replaced, so case and every other character pass through
            // unchanged.
            return "" + "ValraVo.Resources"+ "." + path.Replace('\\', '.').Replace('/', '.');
        }
    }
}
