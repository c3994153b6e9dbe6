/*
 * Holds one process-wide service provider behind a lock, built lazily on first read by
 * InternalConstructDefaultServiceProvider, along with static logging settings. A provider can be
 * supplied only while none exists: once any read has built the default, SetCurrentServiceProvider
 * silently has no effect. A custom provider must therefore be set before the first call that reads
 * CurrentServiceProvider. ConfigureLogging only stores its values under the same lock.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.IoC
{
    public partial class NordicBLEInstanceProvider
    {
        static object _ctxLock = new object();
        static IServiceProvider s_curProvider;
        private static string s_logPath = @"Logs\NordicBLE-{Date}.log";
        private static LogEventLevel s_logLevel = LogEventLevel.Information;
        private static bool s_logToOutput;
        private static bool s_logToConsole;
        private static Serilog.Core.ILogEventSink s_callerSink;

        /// <summary>
        /// Replaces all five settings together, so an omitted sink argument sets the stored sink
        /// back to null.
        /// </summary>
        public static void ConfigureLogging(string logPath, LogEventLevel logLevel, bool logToOutput, bool logToConsole = false, Serilog.Core.ILogEventSink logSink = null)
        {
            lock (_ctxLock)
            {
                s_logLevel = logLevel;
                s_logPath = logPath;
                s_logToOutput = logToOutput;
                s_logToConsole = logToConsole;
                s_callerSink = logSink;
            }
        }

        public static IServiceProvider CurrentServiceProvider
        {
            get
            {
                lock (_ctxLock)
                {
                    // Creation happens inside the lock, so concurrent first readers get a single
                    // shared provider.
                    if (s_curProvider == null)
                    {
                        s_curProvider = InternalConstructDefaultServiceProvider();
                    }
                    return s_curProvider;
                }
            }
            protected set
            {
                lock (_ctxLock)
                {
                    // The first non-null value wins. Null values and any later values are ignored
                    // without an error.
                    if (s_curProvider == null && value != null)
                    {
                        s_curProvider = value;
                    }
                }
            }
        }

        /// <summary>
        /// Each call creates a new logger from the provider's ILoggerFactory and may trigger
        /// building the default provider.
        /// </summary>
        public static ILogger RequestLogInstanceFromProvider(string logName = "")
        {
            return CurrentServiceProvider.GetService<ILoggerFactory>().CreateLogger(logName);
        }

        /// <summary>
        /// Resolved on every access, so whether callers share one enumerator depends on how it is
        /// registered.
        /// </summary>
        public static INordicBLEDongleEnumerator DongleEnumerator => CurrentServiceProvider.GetService<INordicBLEDongleEnumerator>();

        public static void SetCurrentServiceProvider(IServiceProvider provider)
        {
            CurrentServiceProvider = provider;
        }
    }
}
