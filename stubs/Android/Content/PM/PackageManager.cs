// Stand-in for Android.Content.PM.PackageManager (Mono.Android): the installed package is the
// loaded assembly of that name, its versionName the assembly's version; no optional hardware
// features.
using System;
using System.Linq;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureAudioLowLatency = "android.hardware.audio.low_latency";
        public const string FeatureAudioPro = "android.hardware.audio.pro";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == packageName);
            return new PackageInfo { PackageName = packageName, VersionName = assembly.GetName().Version.ToString() };
        }

        public bool HasSystemFeature(string name)
        {
            return false;
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }
}
