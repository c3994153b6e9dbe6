/*
 * Pairs a message type with its serialized data string. The type is required, and null data is
 * stored as an empty string, so readers get a string rather than null.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public class SerializedMessage : ISerializedMessage
    {
        public IMessageType MessageType { get; }
        public string Data { get; }

        public SerializedMessage(IMessageType messageType, string data)
        {
            MessageType = messageType.ThrowIfNull(nameof(messageType));
            Data = data ?? string.Empty;
        }
    }
}
