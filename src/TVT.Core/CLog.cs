using System;
using System.Diagnostics;

namespace Evritra.TVT.Core.Logging
{
    // ---------------- class CLog - Writes log entries
    /// <summary>
    /// Writes each entry as one line through System.Diagnostics.Trace, with the level as its
    /// category, so the program that uses the library chooses where entries go through its trace
    /// listeners.
    /// </summary>
    public static class CLog
    {
        private const string ERROR = "Error";
        private const string WARNING = "Warning";
        private const string EXCEPTION = "Exception";

        public static void writeError(string message, string method)
        {
            write(ERROR, message, method, null, null);
        }

        public static void writeError(string message, string method, long code, object data, StackTrace stackTrace)
        {
            write(ERROR, message, method, null, stackTrace);
        }

        public static void writeWarning(string message, string method)
        {
            write(WARNING, message, method, null, null);
        }

        public static void writeWarning(string message, string method, long code, object data, StackTrace stackTrace)
        {
            write(WARNING, message, method, null, stackTrace);
        }

        public static void writeException(string message, string method, Exception exception)
        {
            write(EXCEPTION, message, method, exception, null);
        }

        // ------------- write - Writes one entry
        /// <summary>
        /// Writes "method: message", followed by the exception and the stack trace when given.
        /// </summary>
        private static void write(string level, string message, string method, Exception exception, StackTrace stackTrace)
        {
            string entry = method + ": " + message;
            if (null != exception)
            {
                entry += Environment.NewLine + exception;
            }
            if (null != stackTrace)
            {
                entry += Environment.NewLine + stackTrace;
            }
            Trace.WriteLine(entry, level);
        }
    }
}
