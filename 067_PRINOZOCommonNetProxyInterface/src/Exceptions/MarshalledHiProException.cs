/*
 * Carries a HiProException across a stream as its tag, the base details, ErrorCode and
 * ErrorMessage. The rebuilt exception keeps the sender's stack trace, source and HResult.
 */
using System;
using System.IO;
using PRINOZO.FCP.Programmers.HiPro;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledHiProException : HiProException
    {
        public MarshalledHiProException(string message, int errorCode, string errorString, string stackTrace, Exception innerEx = null)
            : base(message, errorCode, errorString, innerEx)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        public static void SerializeToStream(HiProException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.HiProException);
            ex.SerializeBaseExceptionDetails(stream);
            // ErrorCode is sent as four bytes, and ErrorMessage follows it; the reader takes them
            // in that same order.
            stream.Write(BitConverter.GetBytes(ex.ErrorCode), 0, sizeof(int));
            stream.WriteString(ex.ErrorMessage);
        }

        /// <summary>
        /// Called after the tag byte has been read.
        /// </summary>
        public static HiProException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            int errorCode = stream.ReadInt32(commandId);
            string errorMessage = stream.ReadString(commandId);

            // The ErrorMessage that was sent is passed as this constructor's errorString argument.
            return new MarshalledHiProException(details.message, errorCode, errorMessage, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
