// Stand-in for Android.OS.Build (Mono.Android): the device's make.
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer
        {
            get { return "Android stand-in"; }
        }
    }
}
