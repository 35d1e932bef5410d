using System;

namespace ValraVo.Debug
{
    /// <summary>
    /// Caltenex library wide debug class. Will be used across all assemblies.
    /// </summary>
    public static class ZSDebug
    {
        /// <summary>
        /// Will be invoked each time a debug log is written in Caltenex.
        /// </summary>
        public static event Action<string> OnLog;

        /// <summary>
        /// Writes a log message.
        /// </summary>
        public static void Log(string log)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            var ev = OnLog;
            // With no subscribers the message is dropped.
            if (ev != null)
            {
                ev(log);
            }
        }
    }
}
