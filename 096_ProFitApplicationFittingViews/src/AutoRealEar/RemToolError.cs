using System;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    /// <summary>
    /// Represents a REM tool error.
    /// </summary>
    public class RemToolError
    {
        /// <summary>
        /// Category of error represented.
        /// </summary>
        public RemToolErrorType Type { get; }

        /// <summary>
        /// Error message.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Exception, if error was generated as a result of one.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Additional data.
        /// </summary>
        public object Data { get; }

        /// <summary>
        /// Type keeps its default enum value with this overload.
        /// </summary>
        public RemToolError(string error, Exception exception = null, object data = null)
        {
            this.Error = error;
            this.Exception = exception;
            this.Data = data;
        }

        public RemToolError(RemToolErrorType type, string error, Exception exception = null, object data = null)
            : this(error, exception, data)
        {
            this.Type = type;
        }

        /// <summary>
        /// Error text is null here, and callers should rely on Exception for detail.
        /// </summary>
        public RemToolError(RemToolErrorType type, Exception exception = null, object data = null)
            : this(type, null, exception, data)
        {
        }
    }
}
