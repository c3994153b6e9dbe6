/*
 * Carries an ArgumentOutOfRangeException across a stream as its tag, the base details, ParamName
 * and ActualValue. The rebuilt exception keeps the sender's stack trace, source and HResult, but
 * ActualValue comes back as text.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledArgumentOutOfRangeException : ArgumentOutOfRangeException
    {
        public MarshalledArgumentOutOfRangeException(string message, string paramName, string actualValue, string stackTrace)
            : base(paramName, actualValue, message)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        public static void SerializeToStream(ArgumentOutOfRangeException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.ArgumentOutOfRangeException);
            ex.SerializeBaseExceptionDetails(stream);
            stream.WriteString(ex.ParamName);
            // Sends the ToString text of ActualValue, or null when there is none; for example, an
            // int 42 arrives as the string "42".
            stream.WriteString(ex.ActualValue?.ToString());
        }

        public static ArgumentOutOfRangeException DeserializeFromStream(Stream stream, Enum commandId)
        {
            var details = stream.DeserializeBaseExceptionDetails(commandId);
            string paramName = stream.ReadString(commandId);
            // Read after paramName, matching the order of the two writes above.
            string actualValue = stream.ReadString(commandId);

            return new MarshalledArgumentOutOfRangeException(details.message, paramName, actualValue, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
