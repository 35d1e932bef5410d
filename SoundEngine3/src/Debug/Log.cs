/*
 * Static relay for log messages: each level has its own event, and each method passes the sender
 * object and message to that event's subscribers, doing nothing when none are attached. Only Debug
 * appends a newline to the message.
 */
using System;

namespace SoundEngine3.Debug
{
    public static class Log
    {
        public static event Action<object, string> OnDebug;
        public static event Action<object, string> OnWarning;
        public static event Action<object, string> OnError;
        public static event Action<object, string> OnCritical;

        public static void Debug(object fromInstance, string message)
        {
            if (OnDebug != null) OnDebug(fromInstance, message + Environment.NewLine);
        }

        public static void Warning(object fromInstance, string message)
        {
            if (OnWarning != null) OnWarning(fromInstance, message);
        }

        public static void Error(object fromInstance, string message)
        {
            if (OnError != null) OnError(fromInstance, message);
        }

        public static void Critical(object fromInstance, string message)
        {
            if (OnCritical != null) OnCritical(fromInstance, message);
        }
    }
}
