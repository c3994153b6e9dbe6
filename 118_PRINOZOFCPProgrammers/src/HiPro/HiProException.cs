using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// Represents an exception thrown from an HiPro programmer
    /// </summary>
    [Serializable]
    public class HiProException : Exception
    {
        /// <summary>
        /// Error code value used when the error code is unknown.
        /// </summary>
        public const int UnknownErrorCode = -1;
        
        /// <summary>
        /// Exception Error Code
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Exception Error Message
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Instantiate a new instance of type HiProException with the specified values
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="errorCode">Exception error code</param>
        /// <param name="errorString">Exception error string</param>
        /// <param name="innerException">Inner exception</param>
        public HiProException(string message, int errorCode = 0, string errorString = null, Exception innerException = null)
            : base(message, innerException)
        {
            // The error code defaults to 0, not UnknownErrorCode.
            ErrorCode = errorCode;
            // A null error string becomes empty, so ErrorMessage is never null after this
            // constructor.
            ErrorMessage = errorString ?? string.Empty;
        }

        /// <summary>
        /// Instantiate a new instance of type HiProException by deserializing the specified
        /// info and context values.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        protected HiProException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These key names must match the ones written in GetObjectData, or deserialization
            // fails.
            ErrorCode = info.GetInt32("ErrorCode");
            ErrorMessage = info.GetString("ErrorMessage");
        }

        /// <inheritdoc cref="Exception.ToString" />
        public override string ToString()
        {
            // Puts the code and message in front of the base text, which includes the stack trace.
            return string.Format(CultureInfo.InvariantCulture, "HiProException: ErrorCode={0}, " +
                "ErrorMessage={1}, Details={2}", ErrorCode, ErrorMessage, base.ToString());
        }

        /// <inheritdoc cref="Exception.GetObjectData" />
        /// <exception cref="ArgumentNullException">if <paramref name="info"/> is <see langword="null"/></exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The custom fields are added before the base data; the key names must stay in step
            // with the deserializing constructor.
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("ErrorMessage", ErrorMessage);

            base.GetObjectData(info, context);
        }
    }
}
