/*
 * Creates MessageWithUuid instances through their internal constructor, so code outside this
 * assembly can build a message naming a single Uuid, with an optional error.
 */
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories
{
    public class MessageWithUuidFactory : IMessageWithUuidFactory
    {
        public IMessageWithUuid CreateBleMessageWithUuid(IMessageType messageType, Uuid uuid, ErrorType errorType = ErrorType.None, string errorMessage = null)
        {
            return new MessageWithUuid(messageType, uuid, errorType, errorMessage);
        }
    }
}
