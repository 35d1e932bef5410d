// Stand-in for Android.OS.Environment (Mono.Android): external storage is always mounted here
// (Context.GetExternalFilesDir gives its folder).
namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }
    }
}
