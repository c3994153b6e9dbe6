/*
 * Carries an ArgumentException across a stream. The writer sends the tag, the base details and
 * ParamName; the reader rebuilds an exception that keeps the sender's message, stack trace, source
 * and HResult. Inner exceptions are not written.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledArgumentException : ArgumentException
    {
        public MarshalledArgumentException(string message, string paramName, string stackTrace, Exception innerEx = null) : base(message, paramName, innerEx)
        {
            StackTrace = stackTrace;
        }

        /// <summary>
        /// Overridden so the rebuilt exception reports the sender's stack trace instead of the
        /// local throw site.
        /// </summary>
        public override string StackTrace { get; }

        public static void SerializeToStream(ArgumentException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.ArgumentException);
            ex.SerializeBaseExceptionDetails(stream);
            stream.WriteString(ex.ParamName);
        }

        /// <summary>
        /// Called after the tag byte has been read, and reads the fields in the same order
        /// SerializeToStream wrote them.
        /// </summary>
        public static ArgumentException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            string paramName = stream.ReadString(commandId);
            return new MarshalledArgumentException(details.message, paramName, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
