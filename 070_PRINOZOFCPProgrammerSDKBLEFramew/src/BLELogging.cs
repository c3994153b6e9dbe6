/*
 * Writes timestamped lines to one process-wide log file under a single static lock. LogString
 * opens the writer lazily, at most once per path. Setting LogFilePath to a new path closes the
 * writer and resets that attempt. LogMethodCall passes the caller's file and member names into
 * LogString.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    public class BLELogging
    {
        private static readonly object _writerLock = new object();
        /// <summary>
        /// Blocks repeated open attempts after the first one and is cleared only when LogFilePath
        /// changes.
        /// </summary>
        private static bool _openAttempted = false;

        public static bool Enabled { get; set; } = false;
        public static bool LogToDebugWhenEnabled { get; set; } = false;
        public static string LogFilePath
        {
            get
            {
                lock (_writerLock)
                {
                    return _logFilePath;
                }
            }

            set
            {
                lock (_writerLock)
                {
                    if (_logFilePath != value)
                    {
                        try
                        {
                            // the most recent value set is the value that we'll use
                            _writer?.Flush();
                            _writer?.Dispose();
                        }
                        catch
                        {
                        }

                        finally
                        {
                            // Runs in finally, so the path switches and the flag resets even if
                            // flushing or disposing throws.
                            _writer = null;
                            _openAttempted = false;
                            _logFilePath = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Defaults to a temp-folder file named with the month, day, year and 24-hour time at type
        /// initialization.
        /// </summary>
        private static string _logFilePath = Path.Combine(Path.GetTempPath(), "BLEActivity_" + DateTime.Now.ToString("MM-dd-yy_HHmmss", CultureInfo.InvariantCulture) + ".log");
        private static StreamWriter _writer;

        public static void LogMethodCall([CallerFilePath] string filePath = "", [CallerMemberName]  string method = "")
        {
            try
            {
                // For example, a call from Scanner.cs in method Connect logs "Scanner.Connect".
                LogString(Path.GetFileNameWithoutExtension(filePath) + "." + method);
            }
            catch
            {
                // continue
            }
        }

        public static string LogString(string str, bool logToConsole = true)
        {
            if (Enabled)
            {
                // hh is the 12-hour clock with no AM/PM marker, so morning and afternoon times
                // look alike.
                string s = FormattableString.Invariant($"{DateTime.Now:hh:mm:ss.fff} : {str}");

                lock (_writerLock)
                {
                    if (_writer == null && !_openAttempted)
                    {
                        // Try opening the log file once if it's not open already, but don't try repeatedly if it fails. 
                        // Setting a new LogFilePath allows another attempt.
                        _openAttempted = true;
                        // If this throws, the exception reaches the caller, and because the flag
                        // is already set, later calls skip logging until the path changes.
                        _writer = new StreamWriter(_logFilePath);
                    }

                    if (_writer != null)
                    {
                        try
                        {
                            _writer.WriteLine(s);
                            _writer.Flush();
                        }
                        catch
                        {
                            // A failed write drops the writer, and because the flag stays set,
                            // logging stays off until LogFilePath changes.
                            _writer?.Dispose();
                            _writer = null;
                        }
                    }
                }
            }
            // Returns the input unchanged, even when logging is disabled.
            return str;
        }
    }
}
