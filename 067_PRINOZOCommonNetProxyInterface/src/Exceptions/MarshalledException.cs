/*
 * Fallback carrier for any exception that has no dedicated case. Only the tag and the base details
 * travel, so the receiver always gets a plain Exception with the sender's message, stack trace,
 * source and HResult.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledException : Exception
    {
        public MarshalledException(string message, string stackTrace, Exception innerEx = null) : base(message, innerEx)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        /// <summary>
        /// The original subclass type and any fields it adds are not written.
        /// </summary>
        public static void SerializeToStream(Exception ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.Exception);
            ex.SerializeBaseExceptionDetails(stream);
        }

        /// <summary>
        /// Expects the tag byte to be consumed already.
        /// </summary>
        public static Exception DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            return new MarshalledException(details.message, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
