/*
 * Sends bytes to a characteristic as a WriteToCharacteristic message, choosing the message type by
 * programmer side and building the message through the payload factory.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public class WriteToCharacteristicCommand: RemoteProgrammerCommandBase, IWriteToCharacteristicCommand
    {
        IMessageWithUuidAndPayloadFactory _messageFactory;

        public WriteToCharacteristicCommand(IRemoteProgrammerMessageHandler messageHandler, IMessageWithUuidAndPayloadFactory messageFactory = null)
            : base(ParentType.Characteristic, BleRequestOrResponse.WriteToCharacteristic, messageHandler)
        {
            // The default factory creates MessageWithUuidAndBinaryPayload through its internal
            // constructor.
            _messageFactory = messageFactory ?? new MessageWithUuidAndPayloadFactory();
        }

        public async Task WriteToCharacteristicAsync(MessageSide side, Uuid characteristicUuid, IEnumerable<byte> data)
        {
            IMessageWithUuidAndBinaryPayload message =
                _messageFactory.CreateBleMessageWithUuidAndPayload(GetMessageType(side), characteristicUuid, data);

            // Goes through SendMessageWithoutResponseAsync, unlike
            // WriteToCharacteristicWithResponseCommand, which awaits
            // SendMessageAndWaitForResponseAsync; an unsupported side has already thrown in
            // GetMessageType.
            await MessageHandler.SendMessageWithoutResponseAsync(message).ConfigureAwait(false);           
        }
    }
}
