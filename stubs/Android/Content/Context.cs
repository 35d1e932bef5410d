// Stand-in for Android.Content.Context (Mono.Android): the app's package, resources, preferences,
// files folder and system services (audio, USB).
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string UsbService = "usb";

        static readonly Dictionary<string, ISharedPreferences> sPreferences = new Dictionary<string, ISharedPreferences>();
        static readonly Resources sResources = new Resources();
        static readonly PackageManager sPackageManager = new PackageManager();
        static readonly Media.AudioManager sAudioManager = new Media.AudioManager();
        static readonly Hardware.Usb.UsbManager sUsbManager = new Hardware.Usb.UsbManager();

        public virtual Resources Resources
        {
            get { return sResources; }
        }

        public virtual PackageManager PackageManager
        {
            get { return sPackageManager; }
        }

        /// <summary>
        /// The package is the assembly that holds the app's context (its activity).
        /// </summary>
        public virtual string PackageName
        {
            get { return GetType().Assembly.GetName().Name; }
        }

        public virtual Context ApplicationContext
        {
            get { return this; }
        }

        /// <summary>
        /// Kept in memory for the life of the process, one set for each name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (sPreferences)
            {
                ISharedPreferences preferences;
                if (!sPreferences.TryGetValue(name, out preferences))
                    sPreferences.Add(name, preferences = new SharedPreferences());
                return preferences;
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService: return sAudioManager;
                case UsbService: return sUsbManager;
                default: return null;
            }
        }

        /// <summary>
        /// The package's folder on external storage, under the temporary folder here.
        /// </summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Android", "data", PackageName, "files");
            if (type != null)
                path = System.IO.Path.Combine(path, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
