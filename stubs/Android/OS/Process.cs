// Stand-in for Android.OS.Process (Mono.Android): the app's own process.
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                System.Environment.Exit(0);
        }
    }
}
