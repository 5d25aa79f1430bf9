using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Evritra.TVT.Core.Logging;

namespace Evritra.SimpleTapResources
{
    // ---------------- class Logging - Short log entries
    /// <summary>
    /// Short error entries, written through CLog under the name of the calling method.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// One error entry with the exception's type and message, without its stack trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogShortException(Exception ex)
        {
            CLog.writeError(describe(ex), callerName());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogShortException(string message, Exception ex)
        {
            CLog.writeError(message + ": " + describe(ex), callerName());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogShortError(string message)
        {
            CLog.writeError(message, callerName());
        }

        private static string describe(Exception ex)
        {
            return (null != ex) ? ex.GetType().Name + ": " + ex.Message : "";
        }

        // ------------- callerName - Identify the method that called into this class
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string callerName()
        {
            // Frame 0 is this method and frame 1 the public method above, so frame 2 is its caller.
            return new StackTrace(2).GetFrame(0).GetMethod().Name;
        }
    }
}
