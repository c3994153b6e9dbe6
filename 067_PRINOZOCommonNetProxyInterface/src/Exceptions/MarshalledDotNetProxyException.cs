/*
 * Carries a DotNetProxyException across a stream as its tag, the base details and the proxy
 * command id. The rebuilt exception keeps the sender's stack trace, source and HResult.
 */
using System;
using System.IO;
using PRINOZO.Common.NetProxyInterface.Commands;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal class MarshalledDotNetProxyException : DotNetProxyException
    {
        public MarshalledDotNetProxyException(string message, ProxyCommandId proxyCommandId, string stackTrace, Exception innerEx = null)
            : base(proxyCommandId, message)
        {
            StackTrace = stackTrace;
        }

        public override string StackTrace { get; }

        public static void SerializeToStream(DotNetProxyException ex, Stream stream)
        {
            stream.WriteByte((byte)KnownExceptionType.DotNetProxyException);
            ex.SerializeBaseExceptionDetails(stream);
            // The command id is cast to int and sent as four bytes in the machine's byte order.
            stream.Write(BitConverter.GetBytes((int)ex.CommandId), 0, sizeof(int));
        }

        /// <summary>
        /// Called after the tag byte has been read.
        /// </summary>
        public static DotNetProxyException DeserializeFromStream(Stream stream, Enum commandId)
        {

            var details = stream.DeserializeBaseExceptionDetails(commandId);
            int proxyCommandId = stream.ReadInt32(commandId);

            // The four-byte value read here is cast back to ProxyCommandId, so both ends must use
            // the same enum values for the id to keep its meaning.
            return new MarshalledDotNetProxyException(details.message, (ProxyCommandId)proxyCommandId, details.stackTrace)
            {
                Source = details.source,
                HResult = details.hResult
            };
        }
    }
}
