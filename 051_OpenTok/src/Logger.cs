using System;
using System.Runtime.InteropServices;

namespace OpenTok
{
    /// <summary>
    /// Provides methods to enable and disable logging.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Defines logging levels.
        /// </summary>
        public enum Level
        {
            /// <summary>
            ///     Logs errors.
            /// </summary>
            Error = 1,
            /// <summary>
            ///     Logs warnings.
            /// </summary>
            Warn = 2,
            /// <summary>
            ///     Logs information.
            /// </summary>
            Info = 3,
            /// <summary>
            ///     Logs debug.
            /// </summary>
            Debug = 4
        }
        /// <summary>
        /// These settings are also read by AddTimestampAndSend, which native code calls through the
        /// registered callback.
        /// </summary>
        private static Level level;
        private static bool addTimestamps;
        private static LogCallback userCallback;
        private static bool isEnabled;

        /// <summary>
        /// Custom logging callback delegate
        /// </summary>
        /// <param name="message">Logging message.</param>
        public delegate void LogCallback(string message);

        // Internal logging callback delegate
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeLogCallback(string message);

        // Helper class to store logging callback reference
        private class NativeLogCallbackHolder
        {
            public NativeLogCallbackHolder()
            {
                // The delegate wraps AddTimestampAndSend directly. Native messages therefore skip
                // Log's level check and prefix, and are forwarded as the native library formatted
                // them.
                Callback = new NativeLogCallback(Logger.AddTimestampAndSend);
            }

            public NativeLogCallback Callback { get; }
        }

        /// <summary>
        /// The delegate is held in a static field so it stays reachable for the life of the
        /// program. Native code keeps only a function pointer, and a collected delegate would leave
        /// that pointer dangling.
        /// </summary>
        static NativeLogCallbackHolder nativeLogCallbackHolder = new NativeLogCallbackHolder();

        /// <summary>
        /// Enables logging with the specified level. You can decide whether or not to add timestamps.
        /// You can also use a custom logging callback. By deafult, it prints log messages to Console.
        /// </summary>
        /// <param name="level">The requested logging level.</param>
        /// <param name="addTimestamps">Whether or not to add timestamps.</param>
        /// <param name="userCallback">An optional custom logging callback.</param>
        public static void Enable(Level level = Level.Debug, bool addTimestamps = true, LogCallback userCallback = null)
        {
            // An enum parameter can carry any integer by cast, such as (Level)7. Undefined values
            // are rejected before any setting changes.
            if (!Enum.IsDefined(typeof(Level), level))
            {
                throw new ArgumentException("Invalid value for level", "level");
            }
            // The settings are stored before the callback is registered, so forwarded messages
            // already see them. Native messages that arrive before isEnabled is set below are
            // dropped by AddTimestampAndSend.
            Logger.level = level;
            Logger.addTimestamps = addTimestamps;
            Logger.userCallback = userCallback;
            NativeMethods.otc_log_set_logger_callback(nativeLogCallbackHolder.Callback);
            NativeMethods.otc_log_enable((int) level);
            isEnabled = true;
        }

        /// <summary>
        /// Disables logging.
        /// </summary>
        public static void Disable()
        {
            // isEnabled is cleared first, so messages still arriving are dropped before the
            // callback is unregistered. Level 0 switches native logging off.
            isEnabled = false;
            NativeMethods.otc_log_enable(0);
            NativeMethods.otc_log_set_logger_callback(null);
        }

        /// <summary>
        ///  Log a message.
        /// </summary>
        /// <param name="level">The level for the message.</param>
        /// <param name="className">The class name.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="message">The message to send.</param>
        internal static void Log(Level level, string className, string methodName, String message, params object[] args)
        {
            // Lower values are more severe. With level Warn (2), Info (3) and Debug (4) messages
            // are dropped.
            if (!isEnabled || level > Logger.level)
            {
                return;
            }

            if (message == null) {
                message = "";
            }

            // message is a format string. A brace without a matching argument makes String.Format
            // throw FormatException.
            message = String.Format(message, args);
            // Example result: "[WARN] VideoFrame.Dispose - Error deleting frame [3]".
            message = String.Format("[{0}] {1}.{2} - {3}", LevelToString(level), className, methodName, message);
            AddTimestampAndSend(message);
        }

        internal static void Debug(string className, string methodName, String message, params object[] args) {
            Log( Level.Debug,  className, methodName, message, args );
        }

        internal static void Info(string className, string methodName, String message, params object[] args) {
            Log( Level.Info,  className, methodName, message, args );
        }

        internal static void Warn(string className, string methodName, String message, params object[] args) {
            Log( Level.Warn,  className, methodName, message, args );
        }

        internal static void Error(string className, string methodName, String message, params object[] args) {
            Log( Level.Error,  className, methodName, message, args );
        }

        // callback to RuntimeMessage (add timestamps and send to callback)
        static void AddTimestampAndSend(string message)
        {
            // This check also covers native messages, which never pass through Log.
            if (!isEnabled)
            {
                return;
            }
            if (addTimestamps)
            {
                // add timestamp
                message = String.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, message);
            }
            // Output goes to the console when no custom callback was given.
            var logCallback = userCallback ?? DefaultLogCallback;
            try
            {
                // Callback exceptions are swallowed so none escape to the logging caller or back
                // through the native callback.
                logCallback(message);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        //Default logging message handler, outputs to console
        static void DefaultLogCallback(string message)
        {
            Console.WriteLine(message);
        }

        private static string LevelToString(Level level)
        {
            switch (level) {
                case Level.Error    : return "ERROR";
                case Level.Warn     : return "WARN";
                case Level.Info     : return "INFO";
                // Debug and any value without its own case map to DEBUG.
                default             : return "DEBUG";
            }

        }

        private static class NativeMethods {
            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void otc_log_set_logger_callback(NativeLogCallback callback);

            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void otc_log_enable(Int32 level);
        }
    }
}
