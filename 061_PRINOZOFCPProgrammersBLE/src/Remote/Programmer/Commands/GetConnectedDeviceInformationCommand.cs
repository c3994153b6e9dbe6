/*
 * Asks the remote programmer which devices it currently has connected and returns its reply
 * message. The command registers one message type, for MessageSide.Both, and builds a request with
 * no custom data from it. It sends the request through the shared message handler and waits up to
 * DefaultTimeout for the matching response. A reply whose ErrorType is anything other than None is
 * turned into a RemoteBleCommunicationErrorException, so callers only receive replies without an
 * error.
 */
#nullable enable
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages;
using PRINOZO.FCP.Programmers.BLE.Remote.Messages.Factories;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    public class GetConnectedDeviceInformationCommand : RemoteProgrammerCommandBase, IGetConnectedDeviceInformationCommand
    {
        #region Constructor

        public GetConnectedDeviceInformationCommand(IRemoteProgrammerMessageHandler messageHandler,
                                                    IBasicBleMessageFactory? basicBleMessageFactory = default)
            : base(ParentType.BleRequest, BleRequestOrResponse.GetConnectedDeviceInformation, messageHandler)
        {
            // A factory is created here only when none is injected.
            _basicBleMessageFactory = basicBleMessageFactory ?? new BasicBleMessageFactory();
        }

        #endregion

        /// <inheritdoc />
        public async Task<IGetConnectedDeviceInformationMessage>
            GetConnectedDeviceInformationAsync()
        {
            var messageToSend = _basicBleMessageFactory.CreateBleMessageThatHasNoCustomData(
                GetMessageType(MessageSide.Both));
            var deviceInformationMessage = await MessageHandler
                .SendMessageAndWaitForResponseAsync<IGetConnectedDeviceInformationMessage>(
                    DefaultTimeout, messageToSend)
                .ConfigureAwait(false);

            // The reply is checked after it arrives. Its error type and error text are carried
            // into the exception, so the caller can tell which remote failure happened.
            if (deviceInformationMessage.ErrorType != ErrorType.None)
                throw new RemoteBleCommunicationErrorException(deviceInformationMessage.ErrorType,
                                                               deviceInformationMessage.ErrorMessage);

            return deviceInformationMessage;
        }

        #region Protected Members

        /// <inheritdoc />
        protected override void InitializeSupportedSideDictionary(ParentType parentType, BleRequestOrResponse childType)
        {
            // Only the Both side is registered. This is why GetConnectedDeviceInformationAsync
            // asks for MessageSide.Both, since the request is not tied to the left or right
            // device.
            MessageTypeDictionary.Add(MessageSide.Both,
                                      MessageTypeFactory.GetMessageType(parentType, MessageSide.Both, childType));
        }

        #endregion
        #region Private Declarations

        private readonly IBasicBleMessageFactory _basicBleMessageFactory;
        #endregion
    }
}
