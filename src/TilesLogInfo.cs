using System.Diagnostics;

namespace Evritra.SimpleTap.AddonInfo
{
    // ---------------- class TilesLogInfo - Used for logging
    public static class TilesLogInfo
    {
        // ------------- methodName - Identify method
        /// <summary>
        /// Identify method for logging
        /// </summary>
        /// <returns>
        /// string - method name
        /// </returns>
        public static string methodName()
        {
            // Skips this frame so the caller's name is returned; inlining of the caller can change
            // the name reported.
            return new StackTrace(1).GetFrame(0).GetMethod().Name;
        }
    }
}
