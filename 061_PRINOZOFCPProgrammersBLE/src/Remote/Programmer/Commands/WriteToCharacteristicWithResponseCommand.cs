/*
 * Sends bytes to a characteristic as a WriteToCharacteristicWithResponse message and awaits the
 * handler's send-and-wait call with the shared ten-second DefaultTimeout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public class WriteToCharacteristicWithResponseCommand: RemoteProgrammerCommandBase, IWriteToCharacteristicWithResponseCommand
    {
        IMessageWithUuidAndPayloadFactory _messageFactory;

        public WriteToCharacteristicWithResponseCommand(IRemoteProgrammerMessageHandler messageHandler, IMessageWithUuidAndPayloadFactory messageFactory = null)
            : base(ParentType.Characteristic, BleRequestOrResponse.WriteToCharacteristicWithResponse, messageHandler)
        {
            _messageFactory = messageFactory ?? new MessageWithUuidAndPayloadFactory();
        }

        public async Task WriteToCharacteristicWithResponseAsync(MessageSide side, Uuid characteristicUuid, IEnumerable<byte> data)
        {
            // An unsupported side throws in GetMessageType before any message is built.
            IMessageWithUuidAndBinaryPayload message =
                _messageFactory.CreateBleMessageWithUuidAndPayload(GetMessageType(side), characteristicUuid, data);

            // The reply, requested as ITypedMessage, is discarded; the task completes when the
            // handler's call does, and any exception that call raises reaches the caller.
            await MessageHandler.SendMessageAndWaitForResponseAsync<ITypedMessage>(RemoteProgrammerCommandBase.DefaultTimeout, message).ConfigureAwait(false);
        }
    }
}
