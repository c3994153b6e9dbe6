/*
 * Carries a SpeedPortProgrammerSDKException across a stream as its tag plus the base details. The
 * receiver gets a SpeedPortProgrammerSDKException that keeps the sender's message, stack trace,
 * source and HResult.
 */
using System;
using System.IO;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledSpeedPortProgrammerSDKException : SpeedPortProgrammerSDKException
    {
        public MarshalledSpeedPortProgrammerSDKException(string message, string stackTrace, Exception innerEx = null) : base(message, innerEx)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        /// <summary>
        /// Only the tag and the shared base fields are written here; no fields specific to this
        /// type are added.
        /// </summary>
        public static void SerializeToStream(SpeedPortProgrammerSDKException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.SpeedPortProgrammerSDKException);
            ex.SerializeBaseExceptionDetails(stream);
        }

        /// <summary>
        /// Expects the tag byte to be consumed already, and reads exactly what SerializeToStream
        /// wrote after it.
        /// </summary>
        public static SpeedPortProgrammerSDKException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            return new MarshalledSpeedPortProgrammerSDKException(details.message, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
