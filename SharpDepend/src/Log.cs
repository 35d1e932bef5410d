using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using Manager = SharpDepend.Manager;
namespace SharpDepend {
    /// <summary>
    /// This class is used to debug and error
    /// </summary>
    public static class Log {
        /// <summary>
        /// Path of the file that log output is appended to. Empty disables file logging.
        /// </summary>
        public static string WriteToFile = string.Empty;

        public static event Action<string> OnDebug;
        public static event Action<string> OnError;
        public static event Action<string> OnWarning;

        /// <summary>
        /// Counts per tag, then per distinct message. Guarded by locking the dictionary itself, so
        /// every read below copies under the same lock.
        /// </summary>
        static Dictionary<string, Dictionary<string, int>> m_softExceptions = new Dictionary<string, Dictionary<string,int>>();
        public static void ReportSoftException(string tag, string message) {
            lock (m_softExceptions) {
                if (!m_softExceptions.ContainsKey(tag))
                    m_softExceptions.Add(tag, new Dictionary<string, int>());
                if (!m_softExceptions[tag].ContainsKey(message))
                    m_softExceptions[tag].Add(message, 0);
                // First report of a message stores 0 and then increments, so a count is never less
                // than 1.
                m_softExceptions[tag][message]++;
            }
            // Also forwarded to the warning channel, without an instance.
            Warning(null, message);
        }
        public static List<string> GetSoftExceptionTags() {
            lock (m_softExceptions)
                return new List<string>(m_softExceptions.Keys);
        }
        public static Dictionary<string, int> GetSoftExceptionCount(string tag) {
            lock (m_softExceptions)
                return new Dictionary<string, int>(m_softExceptions[tag]);
        }

        /// <summary>
        /// Writes the message to log level debug channel
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="message"></param>
        public static void Debug(object instance, string message) {
            // Debug and warning messages go to listeners first and are then appended to the file
            // when WriteToFile is set.
            if (OnDebug != null) OnDebug.Invoke(message);
            LogToFile(message);
        }
        /// <summary>
        /// Writes the message to log level error channel
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="message"></param>
        public static void Error(object instance, string message) {
            // Throwing and catching fills in a stack trace, so the file entry for a plain message
            // has one too.
            try {
                throw new Exception(message);
            } catch (Exception e) {
                Error(instance, e);
            }
        }
        /// <summary>
        /// Writes the message to log level error channel
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="exception"></param>
        public static void Error(object instance, Exception exception) {
            // Listeners receive only the message; the file also gets the stack trace and the inner
            // exceptions.
            if (OnError != null) OnError.Invoke(exception.Message);
            WriteException(instance, exception, 0);
        }

        static void WriteException(object instance, Exception exception, int innerExceptionStep) {
            // Locks on the current WriteToFile string, so changing the path while this runs means
            // a new lock object.
            lock (WriteToFile ?? string.Empty) {
                // The timestamp is written without a newline so the header line below follows it
                // on the same line.
                LogToFile(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture) + ": ", false);

                if (innerExceptionStep == 0) LogToFile("==" + exception.GetType().Name + "==");
                else LogToFile("== InnerException (" + innerExceptionStep + ") " + exception.GetType().Name + "==");
                LogToFile("From instance:");
                LogToFile(instance == null ? "NULL" : instance.ToString());
                LogToFile("Message:");
                LogToFile(exception.Message);
                LogToFile("StackTrace:");
                LogToFile(exception.StackTrace);
                LogToFile("InnerException:");
                if (exception.InnerException != null)
                    WriteException(instance, exception.InnerException, ++innerExceptionStep);
                else LogToFile("NULL");
            }
        }

        /// <summary>
        /// Writes the message to log level warning channel
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="message"></param>
        public static void Warning(object instance, string message) {
            if (OnWarning != null) OnWarning.Invoke( message);
            LogToFile(message);
        }
        /// <summary>
        /// Verifies that 'condition' is true. Currently has no effect, so the app always proceeds.
        /// </summary>
        /// <param name="condition">Condition to teste for.</param>
        /// <param name="message">Message describing the failed condition.</param>
        public static void Assert(bool condition, string message) {
            //If the condition is not met, we should throw an exception.
            //However, in release mode we would want the app to proceed, so
            //we keep the Assert only at debug mode.
        }

        /// <summary>
        /// Writes the given text to a File.
        /// </summary>
        /// <param name="message">message to write to file</param>
        static void LogToFile(string message, bool newLine = true) {
            // Null, empty or whitespace paths turn file logging off.
            if (!string.IsNullOrWhiteSpace(WriteToFile)) {
                Stream file = null;
                if (!Manager.FileManager.PathExist(WriteToFile, false)) {
                    file = Manager.FileManager.CreateFile(WriteToFile);
                } else {
                    file = Manager.FileManager.OpenFile(WriteToFile);
                    // Moves to the end so existing content is kept and the new text is appended.
                    file.Position = file.Length;
                }

                // Disposing the writer disposes the file stream too, so every call opens and
                // closes the file.
                using (StreamWriter writer = new StreamWriter(file)) {
                    if (newLine)
                        writer.WriteLine(message);
                    else
                        writer.Write(message);
                }
            }
        }
    }
}
