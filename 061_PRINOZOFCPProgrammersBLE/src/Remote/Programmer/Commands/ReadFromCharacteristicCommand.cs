/*
 * Reads the value of a characteristic from the device on one side of the remote programmer and
 * returns it as bytes. A request is built from that side's message type and the characteristic
 * UUID, then sent through the shared message handler, which waits up to DefaultTimeout. The
 * reply's UUID is compared with the requested one. On a mismatch the request is logged and raised
 * as BLEDeviceCommunicationException, so no data from another characteristic is returned.
 */
#nullable enable
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.RemoteProgramming;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public class ReadFromCharacteristicCommand : RemoteProgrammerCommandBase, IReadFromCharacteristicCommand
    {
        #region Constructor

        public ReadFromCharacteristicCommand(IRemoteProgrammerMessageHandler messageHandler,
                                             ICategorizedLogger              log,
                                             IMessageWithUuidFactory?        messageFactory = default)
            : base(ParentType.BleRequest, BleRequestOrResponse.ReadFromCharacteristic, messageHandler)
        {
            _messageFactory = messageFactory ?? new MessageWithUuidFactory();
            // A logger that is passed in is used as is. Only a null one is replaced by the common
            // logger, bound to this class's category.
            _log            = log ?? Logger.Common().BindCategory(nameof(ReadFromCharacteristicCommand));
        }

        #endregion

        public async Task<byte[]> ReadFromCharacteristicAsync(
            MessageSide side, Uuid characteristicUuid)
        {
            var messageToSend
                = _messageFactory.CreateBleMessageWithUuid(GetMessageType(side), characteristicUuid);
            var responseData = await MessageHandler
                .SendMessageAndWaitForResponseAsync<IMessageWithUuidAndBinaryPayload>(DefaultTimeout,
                    messageToSend)
                .ConfigureAwait(false);

            // The handler matches a reply to a request only by when it arrives, not by its
            // content. This check stops a reply meant for a different characteristic from being
            // returned as if it were the requested value.
            if (responseData.Uuid != characteristicUuid)
            {
                // The message holds the side, both UUIDs and the payload in space-separated hex,
                // so a mismatch can be diagnosed from the log alone.
                var message = $"{side}: Request {nameof(ReadFromCharacteristicAsync)} for UUID {characteristicUuid} received the wrong response of UUID {responseData.Uuid} and payload {responseData.Payload?.ToHexString(" ")}";
                _log.Error(message);
                throw new BLEDeviceCommunicationException(message);
            }

            return responseData.Payload.ToArray();
        }
        #region Private Declarations

        private IMessageWithUuidFactory _messageFactory;
        private readonly ICategorizedLogger _log;
        #endregion
    }
}
