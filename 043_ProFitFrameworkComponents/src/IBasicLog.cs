/*
 * Declares the logging contract that HttpClientInstance writes through. Each of the five level
 * methods takes a message object and an optional exception, and a matching IsEnabled flag lets
 * callers check that level first. Further members are named for assertions, thrown errors and
 * fatals, and swallowed-exception entries tied to a stack frame.
 */
using System;

namespace ProFit.Framework.Components
{
    public interface IBasicLog
    {
        string Category { get; }
        void Assert(bool condition, object message);
        void ThrowError(Exception exception);
        void ThrowFatal(Exception exception);
        void Debug(object message, Exception ex = null);
        void SwallowedExceptionDebug(int whichFrame, object message = null, Exception ex = null);
        /// <summary>
        /// Logs the direct caller's frame.
        /// </summary>
        void SwallowedExceptionDebug(object message, Exception ex = null);
        void Info(object message, Exception ex = null);
        void Warn(object message, Exception ex = null);
        void Error(object message, Exception ex = null);
        void Fatal(object message, Exception ex = null);
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
    }
}
