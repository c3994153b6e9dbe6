/*
 * Carries an InvalidOperationException across a stream as its tag plus the base details only. The
 * receiver gets back an exception that reports the sender's message, stack trace, source and
 * HResult.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledInvalidOperationException : InvalidOperationException
    {
        public MarshalledInvalidOperationException(string message, string stackTrace, Exception innerEx = null) : base(message, innerEx)
        {
            StackTrace = stackTrace;
        }

        /// <summary>
        /// Overridden so the rebuilt exception shows where it was first thrown on the sending side,
        /// not where it is rethrown locally.
        /// </summary>
        public override string StackTrace { get; }

        public static void SerializeToStream(InvalidOperationException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.InvalidOperationException);
            ex.SerializeBaseExceptionDetails(stream);
        }

        /// <summary>
        /// Expects the tag byte to be consumed already; no fields follow the base details.
        /// </summary>
        public static InvalidOperationException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            return new MarshalledInvalidOperationException(details.message, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
