using System;
using System.Diagnostics;
using MS.Kernel32;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Logging
{
    [ExcludeFromCodeCoverage]
    public class Logger : IDisposable
    {
        public static Logger Instance
        {
            get
            {
                // The lazy creation has no lock, so two threads that first reach this at the same
                // moment could each build a Logger and each open the log file.
                if (_Instance == null){ _Instance = new Logger();}
                return _Instance;
            }
        }
        
        /// <summary>
        /// Exceptions will be logged if this trace level is set.
        /// </summary>
        private TraceSwitch exceptionsSwitch;

        /// <summary>
        /// Events will be logged when this switch is enabled.
        /// </summary>
        private BooleanSwitch eventMessagesSwitch;

        // Path to the log files
        string LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        string LogFileName = "\\SpeedPortProgrammerSDK.log";

        private TextWriterTraceListener logFileListener;

        // Utility class to help mark time related to logging.
        HiPerfTimer m_Timer = new HiPerfTimer();


        private static Logger _Instance;

        private Logger()
        {
            // handle for setting the log levels.
            this.exceptionsSwitch = new TraceSwitch("SpeedPortProgrammerSDKExceptionsSwitch", "SpeedPortProgrammerSDK Exceptions Logging");
            this.eventMessagesSwitch = new BooleanSwitch("SpeedPortProgrammerSDKEventMessagesSwitch", "SpeedPortProgrammerSDK Event Messages Logging");
            // The file is created up front only when a switch was already turned on at
            // construction. Otherwise it waits until a setter enables logging.
            if (this.exceptionsSwitch.Level != TraceLevel.Off || this.eventMessagesSwitch.Enabled)
            {
                CreateLogFile();
            }
        }
 
        public void Log(string className, string eventName, Exception ex)
        {
            // Exception logging depends on the listener existing rather than on any one switch, so
            // the switch level alone chooses the detail. Off writes nothing.
            if (this.logFileListener != null)
            {
                //// Prepare exception to be logged.
                string exceptionString = string.Empty;

                if (this.exceptionsSwitch.Level == TraceLevel.Verbose)
                {
                    //// Readable string that includes the entire exception (with all its inner exception).
                    exceptionString = this.GetExceptionString(ex, Logger.ExceptionFormat.Full);

                    //// Log the exception.
                    this.LogMessage(className, eventName, exceptionString);
                }
                else if (this.exceptionsSwitch.Level == TraceLevel.Info)
                {
                    //// Only source & message for each exception in the chain.
                    exceptionString = this.GetExceptionString(ex, Logger.ExceptionFormat.SourceAndMessage);

                    //// Log the exception.
                    this.LogMessage(className, eventName, exceptionString);
                }
                else if (this.exceptionsSwitch.Level == TraceLevel.Warning || this.exceptionsSwitch.Level == TraceLevel.Error)
                {
                    //// Only message for each exception in the chain.
                    exceptionString = this.GetExceptionString(ex, Logger.ExceptionFormat.Message);

                    //// Log the exception.
                    this.LogMessage(className, eventName, exceptionString);
                }
                else
                {
                    //// no need to do anything, this switch level doesn't require any action.
                }
            }
        }

        public void Log(string className, string eventName, string message)
        {
            // This overload checks only the message switch. LogMessage still drops the entry when
            // no listener exists.
            if (this.eventMessagesSwitch.Enabled)
            {
                LogMessage(className, eventName, message);
            }
        }
        /// <summary>
        /// Logs the specified data array.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <param name="data">The data.</param>
        public void LogArray(string className, string eventName, int dataLength, byte[] data)
        {
            if (this.logFileListener != null)
            {
                string sData = string.Empty;
                int iCount = 0;
                if (eventMessagesSwitch.Enabled)
                {
                    // dataLength must not exceed data.Length or the indexer throws. A length of
                    // zero logs "Data -> 0x" with no bytes. For bytes 1 and 171 the output is
                    // "01,AB".
                    for (iCount = 0; iCount < dataLength; iCount++)
                    {
                        sData += data[iCount].ToString("X2", CultureInfo.InvariantCulture);
                        if (iCount != dataLength - 1)
                        {
                            sData += ",";
                        }
                    }
                    LogMessage(className, eventName, "Length -> " + dataLength.ToString(CultureInfo.InvariantCulture) + " Data -> 0x" + sData);
                }
            }
        }

        public void SetExceptionLoggingLevel(TraceLevel Level)
        {
            this.exceptionsSwitch.Level = Level;

            // If this is first time any logging is enabled, then create log file.
            if (this.logFileListener == null && Level != TraceLevel.Off)
            {
                this.CreateLogFile();
            }
        }

        public void SetMessageEventLevel(bool Enable)
        {
            if (Enable)
            {
                this.eventMessagesSwitch.Enabled = true;

                // If this is first time message event logging is enabled, then create log file.
                if (this.logFileListener == null)
                {
                    this.CreateLogFile();
                }
            }
            else
            {
                this.eventMessagesSwitch.Enabled = false;
            }
        }
        /// <summary>
        /// Determines whether the logging level or event message logging is on
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is logging is on]; otherwise, <c>false</c>.
        /// </returns>
        public bool LoggingEnabled()
        {
            bool enabled = false;
            // This reports the switch settings only. It can be true while no file exists if
            // CreateLogFile failed.
            if (this.eventMessagesSwitch.Enabled || this.exceptionsSwitch.Level != TraceLevel.Off)
            {
                enabled = true;
            }

            return enabled;
        }

        void CreateLogFile()
        {
            string filePath = LogFilePath;
            filePath += LogFileName;

            try
            {
                // FileMode.Create truncates any existing log, so each new Logger starts an empty
                // file. On failure the listener stays null and all logging silently does nothing.
                FileStream fs = new FileStream(filePath, FileMode.Create);
                this.logFileListener = new TextWriterTraceListener(fs);
            }
            catch (Exception )
            {
                ////no-op, swallow exception
            }

        }
        
        ////Adds a single timestamped log entry
        void LogMessage(string className, string eventName, string message)
        {
            if (this.logFileListener != null)
            {
                // The timestamp and the message go out as two writes, so concurrent callers could
                // interleave them.
                this.logFileListener.Write("[" + this.m_Timer.SnapShotInWholeMs + "]:");
                // The category becomes the "Class.Event" prefix in front of the message.
                this.logFileListener.WriteLine(message, className + "." + eventName);
                // Flushing after every entry keeps the file complete if the process ends without
                // Dispose.
                this.logFileListener.Flush();
            }
        }

        //// Returns a readable string for the given exception.
        private string GetExceptionString(Exception ex, ExceptionFormat ef)
        {
            string innerExString = string.Empty;

            // Full uses ToString, which already includes inner exceptions. The other formats
            // recurse so that each exception in the chain gets its own line, outermost first.
            string str = string.Empty;

            // If user asked for full exception info, call ToString() on the exception.
            if (ef == ExceptionFormat.Full)
            {
                str = ex.ToString();
            }
            else
            {
                // IE. user only wants message and/or source of the exception.
                // check if inner exception exists.  If yes, we need to recurse.
                if (ex.InnerException != null)
                {
                    // recurse
                    innerExString = this.GetExceptionString(ex.InnerException, ef);
                }

                // Get message, source strings.
                if (ef == ExceptionFormat.SourceAndMessage)
                {
                    // full source and message
                    string source = "Source = Null";
                    string message = "Message = Null";

                    if (ex.Source != null)
                    {
                        source = "Source = " + ex.Source.ToString();
                    }

                    if (ex.Message != null)
                    {
                        message = "Message = " + ex.Message.ToString();
                    }

                    // merge source and message for return value.
                    str = source + ", " + message;
                }
                else if (ef == ExceptionFormat.Message)
                {
                    // if Message == ef, just include the Message string for return value.
                    string message = "Message = Null";

                    if (ex.Message != null)
                    {
                        message = "Message = " + ex.Message.ToString();
                    }

                    str = message;
                }

                // Append innerExString.
                if (!string.IsNullOrEmpty(innerExString))
                {
                    str = str + Environment.NewLine + innerExString;
                }
            }
            return str;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The timer is stopped only to record an end time; log timestamps use snapshots and do
            // not depend on it.
            m_Timer.Stop();

            // The listener owns the FileStream, so disposing it closes the log file. The singleton
            // keeps this disposed listener afterward.
            if (disposing && this.logFileListener != null)
            {
                this.logFileListener.Dispose();
            }
        }

        private enum ExceptionFormat { Full, SourceAndMessage, Message }
    }
}
