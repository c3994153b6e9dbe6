using System;
using ProFit.Framework.Components;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Creates log entries
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// The log itself
        /// </summary>
        private static IBasicLog _Log;

        /// <summary>
        /// The Log itself 
        /// </summary>
        private static IBasicLog Log
        {
            // Created lazily on first use; the check is not synchronized, so concurrent first
            // calls may each fetch a logger.
            get { return _Log ?? (_Log = BasicLogManager.GetLogger(typeof(Logger))); }
        }

        /// <summary>
        /// Creates a Debug log entry
        /// </summary>
        /// <param name="message">Message to post</param>
        /// <param name="ex">Exception to post</param>
        public static void LogDebugEntry(string message, Exception ex = null)
        {
            // The exception is optional and is passed through as null when omitted.
            Log.Debug(message, ex);
        }

        /// <summary>
        /// Creates an Information log entry
        /// </summary>
        /// <param name="message">Message to post</param>
        /// <param name="ex">Exception to post</param>
        public static void LogInfoEntry(string message, Exception ex = null)
        {
            Log.Info(message, ex);
        }
    }
}
