/*
 * Sends a request to subscribe to notifications from a characteristic, choosing the message type
 * by programmer side.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public class SubscribeToCharacteristicCommand : RemoteProgrammerCommandBase, ISubscribeToCharacteristicCommand
    {
        IMessageWithUuidFactory _messageFactory;

        public SubscribeToCharacteristicCommand(IRemoteProgrammerMessageHandler messageHandler, IMessageWithUuidFactory messageFactory = null)
            : base(ParentType.Characteristic, BleRequestOrResponse.SubscribeToCharacteristicNotifications, messageHandler)
        {
            _messageFactory = messageFactory ?? new MessageWithUuidFactory();
        }

        public async Task SubscribeToCharacteristicNotificationsAsync(MessageSide side, Uuid characteristicUuid)
        {
            // GetMessageType throws ArgumentOutOfRangeException for a side other than
            // ProgrammerFcp or ProgrammerTcp before any message is built, so nothing is sent.
            IMessageWithUuid message = _messageFactory.CreateBleMessageWithUuid(GetMessageType(side), characteristicUuid);

            // Uses the handler's send-without-response call; the await completes when that call's
            // task does, and any exception it throws reaches the caller.
            await MessageHandler.SendMessageWithoutResponseAsync(message).ConfigureAwait(false);
        }
    }
}
