/*
 * Extension that formats IEnviromentStatistics values as one labelled line each. It reuses a
 * single static StringBuilder that is cleared at the start of every call.
 */
using System.Text;

namespace SharpDepend {
    public static class MyClass {
        private static StringBuilder mSB = new StringBuilder();
        public static string Report(this IEnviromentStatistics _this) {
            mSB.Clear();
            mSB.AppendLine("AppMemoryUsed: " + ToMemoryString(_this.AppMemoryUsed));
            mSB.AppendLine("TotalMemory: " + ToMemoryString(_this.TotalMemory));
            mSB.AppendLine("CPUSpeed: " + _this.CPUSpeed);
            mSB.AppendLine("CPUProcessors: " + _this.CPUProcessors);
            mSB.AppendLine("Device: " + _this.Device);
            return mSB.ToString();
        }
        private static string ToMemoryString(long bytes) {
            // Integer division truncates to whole units of 1024 × 1024 bytes: 1572864 bytes gives
            // "1 Mb", and anything under 1048576 gives "0 Mb".
            return (bytes / 1024 / 1024) + " Mb";
        }
    }
}
