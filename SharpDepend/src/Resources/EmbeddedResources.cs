using System;
using System.Reflection;
using System.IO;

namespace SharpDepend.Resources
{
    public static class EmbeddedResources
    {
        /// <summary>
        /// Gets an embedded resource stream.
        /// </summary>
        /// <param name="path">Which resource. Use GetResourceID to find out the path.</param>
        public static Stream GetResource(string path)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resources = assembly.GetManifestResourceNames();
            // Manifest names separate folders with dots, so both slash kinds become '.', e.g.
            // "Icons/a.png" becomes "SharpDepend.Resources.Icons.a.png". An unknown name returns
            // null.
            return assembly.GetManifestResourceStream("SharpDepend.Resources."+path.Replace('\\','.').Replace('/','.'));
        }

        public static string GetResourceID(string path)
        {
            return "SharpDepend.Resources." + path.Replace('\\', '.').Replace('/', '.');
        }
    }
}
