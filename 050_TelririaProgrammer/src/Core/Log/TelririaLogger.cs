/*
 * Wraps an ILogger with the level-named methods the core calls. Every call ends in one Log call
 * with the fixed template "{Message}", so the text is passed as a structured value and braces
 * inside it are never read as placeholders. The level is checked first, so disabled levels skip
 * formatting.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Telriria.Programmer.Core.Log
{
    /// <summary>
    /// The logging calls the programmer core makes, written to a Microsoft.Extensions.Logging logger.
    /// </summary>
    public sealed class TelririaLogger
    {
        private readonly ILogger _logger;

        internal TelririaLogger(ILogger logger)
        {
            _logger = logger;
        }

        public bool IsTraceEnabled => _logger.IsEnabled(LogLevel.Trace);

        /// <summary>
        /// Unlike the other methods, this one does not check IsEnabled itself and leaves that to
        /// the logger.
        /// </summary>
        public void Log(LogLevel level, string message) => _logger.Log(level, "{Message}", message);

        public void Trace(string message) => Write(LogLevel.Trace, message, null);
        public void TraceFormat(string format, params object[] args) => WriteFormat(LogLevel.Trace, format, args);
        public void Debug(string message, Exception exception = null) => Write(LogLevel.Debug, message, exception);
        public void DebugFormat(string format, params object[] args) => WriteFormat(LogLevel.Debug, format, args);
        public void Info(string message, Exception exception = null) => Write(LogLevel.Information, message, exception);
        public void InfoFormat(string format, params object[] args) => WriteFormat(LogLevel.Information, format, args);
        public void Warn(string message, Exception exception = null) => Write(LogLevel.Warning, message, exception);
        public void WarnFormat(string format, params object[] args) => WriteFormat(LogLevel.Warning, format, args);
        public void Error(string message, Exception exception = null) => Write(LogLevel.Error, message, exception);
        /// <summary>
        /// A null exception is logged with a null message.
        /// </summary>
        public void Error(Exception exception) => Write(LogLevel.Error, exception?.Message, exception);
        public void ErrorFormat(string format, params object[] args) => WriteFormat(LogLevel.Error, format, args);

        private void Write(LogLevel level, string message, Exception exception)
        {
            if (_logger.IsEnabled(level))
            {
                _logger.Log(level, exception, "{Message}", message);
            }
        }

        private void WriteFormat(LogLevel level, string format, object[] args)
        {
            if (_logger.IsEnabled(level))
            {
                // string.Format runs only when there are args, so a plain message such as "{0}" is
                // logged unchanged. With args, a format that does not fit them throws
                // FormatException from the logging call.
                _logger.Log(level, "{Message}", args == null || args.Length == 0 ? format : string.Format(format, args));
            }
        }
    }
}
