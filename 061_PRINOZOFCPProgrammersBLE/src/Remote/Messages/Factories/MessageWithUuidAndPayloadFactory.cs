/*
 * Creates MessageWithUuidAndBinaryPayload instances through their internal constructor, for
 * commands that send a characteristic Uuid together with data.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
    public class MessageWithUuidAndPayloadFactory : IMessageWithUuidAndPayloadFactory
    {
        public IMessageWithUuidAndBinaryPayload CreateBleMessageWithUuidAndPayload(IMessageType messageType, Uuid uuid, IEnumerable<byte> payload, ErrorType errorType = ErrorType.None, string errorMessage = null)
        {
            // The payload sequence is passed on unchanged; by default the message carries
            // ErrorType.None and no error message.
            return new MessageWithUuidAndBinaryPayload(messageType, uuid, payload, errorType, errorMessage);
        }
    }
}
