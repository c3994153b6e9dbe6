/*
 * Carries an ArgumentNullException across a stream as its tag, the base details and ParamName. The
 * reader gets back an exception that reports the sender's stack trace, source and HResult.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledArgumentNullException : ArgumentNullException
    {
        public MarshalledArgumentNullException(string message, string paramName, string stackTrace)
            : base(paramName, message)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        public static void SerializeToStream(ArgumentNullException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.ArgumentNullException);
            ex.SerializeBaseExceptionDetails(stream);
            stream.WriteString(ex.ParamName);
        }

        /// <summary>
        /// Expects the tag byte to be consumed already, and reads ParamName after the base details,
        /// just as SerializeToStream wrote it.
        /// </summary>
        public static ArgumentNullException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            string paramName = stream.ReadString(commandId);
            return new MarshalledArgumentNullException(details.message, paramName, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
