/*
 * Exception that carries the ProtocolErrorId decoded from a protocol_error event; the message and
 * inner exception are optional.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    [Serializable]
    public sealed class BluegigaProtocolException : Exception
    {
        public BluegigaProtocolException(ProtocolErrorId errorId) : this(errorId, null) { }
        public BluegigaProtocolException(ProtocolErrorId errorId, string message) : this(errorId, message, null) { }

        public BluegigaProtocolException(ProtocolErrorId errorId, string message, Exception innerException) : base(message, innerException) => ProtocolErrorId = errorId;

        /// <summary>
        /// Constructor used when the exception is deserialized.
        /// </summary>
        BluegigaProtocolException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }

        public ProtocolErrorId ProtocolErrorId { get; }
    }
}
