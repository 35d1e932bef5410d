// Stand-in for Android.Util.Log (Mono.Android): logcat is the console here.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        static int Write(string priority, string tag, string msg)
        {
            string line = priority + "/" + tag + ": " + msg;
            System.Console.WriteLine(line);
            return line.Length;
        }
    }
}
