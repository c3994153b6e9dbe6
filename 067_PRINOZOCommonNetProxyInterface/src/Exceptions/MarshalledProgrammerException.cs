/*
 * Carries a ProgrammerException across a stream as its tag plus the base details. The receiver
 * gets a ProgrammerException that keeps the sender's message, stack trace, source and HResult.
 */
using System;
using System.IO;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledProgrammerException : ProgrammerException
    {
        public MarshalledProgrammerException(string message, string stackTrace, Exception innerEx = null) : base(message, innerEx)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }


        /// <summary>
        /// Any fields a ProgrammerException subclass may add are not written, only the base
        /// details.
        /// </summary>
        public static void SerializeToStream(ProgrammerException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.ProgrammerException);
            ex.SerializeBaseExceptionDetails(stream);
        }

        /// <summary>
        /// Expects the tag byte to be consumed already by DeserializeExceptionFromStream.
        /// </summary>
        public static ProgrammerException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            return new MarshalledProgrammerException(details.message, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
