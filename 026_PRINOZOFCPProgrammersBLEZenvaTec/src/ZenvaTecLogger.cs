/*
 * Bridges Microsoft.Extensions.Logging onto BLELogging. The provider caches one logger per
 * category name, so repeated CreateLogger calls return the same instance. Each logger checks the
 * global BLELogging switch, builds a tab-separated line carrying a level tag, category, message
 * and exception, and forwards it. Scopes are not supported, and BeginScope returns null.
 */
using System;
using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec
{
    internal class ZenvaTecLoggerProvider : ILoggerProvider
    {
        /// <summary>
        /// GetOrAdd keeps one instance per category even under concurrent calls, though the factory
        /// may run more than once.
        /// </summary>
        private readonly ConcurrentDictionary<string, ILogger> _loggers = new();

        public ILogger CreateLogger(string categoryName) =>
            _loggers.GetOrAdd(categoryName, s => new ZenvaTecLogger(s));

        public void Dispose()
        {
            // Clearing only empties the cache, and loggers already handed out keep working because
            // they hold no reference to the provider.
            _loggers.Clear();
        }

        internal class ZenvaTecLogger : ILogger
        {
            private readonly string _loggerName;

            public ZenvaTecLogger(string name)
            {
                _loggerName = name;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                // The level is ignored, so all levels are on or all are off together.
                return BLELogging.Enabled;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                {
                    return;
                }

                if (formatter == null)
                {
                    throw new ArgumentNullException(nameof(formatter));
                }

                // The exception is appended through its string form. With no exception the line
                // ends in a trailing space.
                string message = $"{_loggerName}\t{formatter(state, exception)} {exception}";

                if (!string.IsNullOrEmpty(message) || exception != null)
                {
                    // For example, Warning with category "Scan" and text "x" gives
                    // "\tWARN\tScan\tx ". Unlisted levels such as None are tagged INFO.
                    message = logLevel switch
                    {
                        LogLevel.Critical => "\tFATAL\t" + message,
                        LogLevel.Debug => "\tDEBUG\t" + message,
                        LogLevel.Trace => "\tTRACE\t" + message,
                        LogLevel.Error => "\tERROR\t" + message,
                        LogLevel.Information => "\tINFO\t" + message,
                        LogLevel.Warning => "\tWARN\t" + message,
                        _ => "\tINFO\t" + message
                    };

                    BLELogging.LogString(message);
                }
            }
        }
    }
}
