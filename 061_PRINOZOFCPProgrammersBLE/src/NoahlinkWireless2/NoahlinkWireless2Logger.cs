/*
 * Adapts Microsoft.Extensions.Logging calls to BLELogging. Each enabled entry is written as one
 * tab-separated line: a level tag, then the logger's category name, the formatted message and the
 * exception text. Only the global BLELogging.Enabled switch decides whether anything is written;
 * the requested level does not. Scopes are not supported, and BeginScope returns null, which a
 * using statement tolerates.
 */
using System;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Microsoft.Extensions.Logging;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    internal class NoahlinkWireless2Logger : ILogger
    {
        private readonly string _name;

        public NoahlinkWireless2Logger(string name)
        {
            _name = name;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return BLELogging.Enabled;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
                                              Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // This check runs after the enabled check, so a null formatter only throws while
            // logging is enabled.
            if (formatter is null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            // With name "Conn", text "opened" and no exception, this gives Conn, a tab, opened and
            // a trailing space, because a null exception interpolates as empty.
            string message = $"{_name}\t{formatter(state, exception)} {exception}";

            if (!string.IsNullOrEmpty(message) || exception != null)
            {
                // Critical is tagged FATAL, and any level without its own case, such as None,
                // falls back to INFO.
                string logLevelString = logLevel switch
                {
                    LogLevel.Critical => "\tFATAL\t",
                    LogLevel.Debug => "\tDEBUG\t",
                    LogLevel.Trace => "\tTRACE\t",
                    LogLevel.Error => "\tERROR\t",
                    LogLevel.Information => "\tINFO\t",
                    LogLevel.Warning => "\tWARN\t",
                    _ => "\tINFO\t"
                };

                message = logLevelString + message;
                BLELogging.LogString(message, false);
            }
        }
    }
}
