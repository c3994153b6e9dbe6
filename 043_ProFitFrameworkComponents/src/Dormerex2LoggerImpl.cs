/*
 * Adapts an ICategorizedLogger to IBasicLog by forwarding each call to the wrapped logger. Object
 * messages are turned into text with ToString, and a null message is passed on as null. The
 * category is read from the wrapped logger. The Throw methods log at error or fatal level and then
 * throw the same exception. The swallowed-exception methods build a debug line that includes one
 * frame of the current call stack.
 */
using PRINOZO.Common.Logging;
using System;
using System.Diagnostics;

namespace ProFit.Framework.Components
{
    /// <inheritdoc />
    internal class Dormerex2LoggerImpl : IBasicLog
    {
        /// <summary>
        /// The one logger every member forwards to; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        public string Category => _logger.Category;

        /// <summary>
        /// Internal implementation of <see cref="ICategorizedLogger"/> as <see cref="IBasicLog"/>.
        /// </summary>
        /// <param name="logger">The <see cref="ICategorizedLogger"/> to use for logging operations. Cannot be <see langword="null"/>.</param>
        public Dormerex2LoggerImpl(ICategorizedLogger logger)
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public void Assert(bool condition, object message)
        {
            // Logs a warning only when the condition is false; a true condition writes nothing.
            if (!condition)
            {
                _logger.Warn(message?.ToString());
            }
        }

        /// <inheritdoc />
        public void ThrowError(Exception exception)
        {
            // Reading exception.Message means a null exception fails here, before anything is
            // logged.
            _logger.Error(exception.Message, exception);
            // Rethrowing with throw exception makes an exception that was thrown earlier report
            // its stack trace from this method onward.
            throw exception;
        }

        /// <inheritdoc />
        public void ThrowFatal(Exception exception)
        {
            _logger.Fatal(exception.Message, exception);
            throw exception;
        }

        /// <inheritdoc />
        public void Debug(object message, Exception ex = null)
        {
            _logger.Debug(message?.ToString(), ex);
        }

        /// <inheritdoc />
        public void SwallowedExceptionDebug(int whichFrame, object message = null, Exception ex = null)
        {
            // Frame 0 is this method and frame 1 its caller; an index past the stack gives a null
            // frame, so ToString would throw.
            var stackInfo = new StackTrace(true).GetFrame(whichFrame).ToString();
            // A null message becomes empty text in the interpolation, leaving only the prefix and
            // the frame description.
            _logger.Debug($"Swallowed Exception ~ {message} {stackInfo}", ex);
        }

        /// <inheritdoc />
        public void SwallowedExceptionDebug(object message, Exception ex = null)
        {
            // Frame 2 counts past the three-argument overload (0) and this overload (1), so the
            // logged frame is the code that called this method.
            SwallowedExceptionDebug(2, message, ex);
        }

        /// <inheritdoc />
        public void Info(object message, Exception ex = null)
        {
            _logger.Info(message?.ToString(), ex);
        }

        /// <inheritdoc />
        public void Warn(object message, Exception ex = null)
        {
            _logger.Warn(message?.ToString(), ex);
        }

        /// <inheritdoc />
        public void Error(object message, Exception ex = null)
        {
            _logger.Error(message?.ToString(), ex);
        }

        /// <inheritdoc />
        public void Fatal(object message, Exception ex = null)
        {
            _logger.Fatal(message?.ToString(), ex);
        }

        /// <inheritdoc />
        public bool IsDebugEnabled => _logger.ParentLogger.GetLogLevel(_logger.Category) == LogLevel.Debug;

        /// <inheritdoc />
        public bool IsInfoEnabled => _logger.ParentLogger.GetLogLevel(_logger.Category) == LogLevel.Info;

        /// <inheritdoc />
        public bool IsWarnEnabled => _logger.ParentLogger.GetLogLevel(_logger.Category) == LogLevel.Warn;

        /// <inheritdoc />
        public bool IsErrorEnabled => _logger.ParentLogger.GetLogLevel(_logger.Category) == LogLevel.Error;

        /// <inheritdoc />
        public bool IsFatalEnabled => _logger.ParentLogger.GetLogLevel(_logger.Category) == LogLevel.Fatal;
    }
}
