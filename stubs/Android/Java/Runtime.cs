// Stand-in for Java.Lang.Runtime (Mono.Android): the memory of the running process.
namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime sRuntime = new Runtime();

        public static Runtime GetRuntime()
        {
            return sRuntime;
        }

        public long TotalMemory()
        {
            // The process working set, not Java's heap total.
            return System.Environment.WorkingSet;
        }

        public long FreeMemory()
        {
            return System.Math.Max(0, System.Environment.WorkingSet - System.GC.GetTotalMemory(false));
        }
    }
}
