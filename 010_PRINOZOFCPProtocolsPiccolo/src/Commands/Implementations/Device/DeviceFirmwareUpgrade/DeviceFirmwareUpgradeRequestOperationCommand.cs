using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeRequestOperationCommand for PICCOLO using a piccolo factory.
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeRequestOperationCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1 instead.")]
    public class DeviceFirmwareUpgradeRequestOperationCommand : IDeviceFirmwareUpgradeRequestOperationCommand
    {
        /// <summary>
        /// Holds only its dependencies; the request type alone selects the operation.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeRequestOperationCommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeRequestOperationCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeRequestOperationCommand(
            IDeviceFirmwareUpgradeRequestOperationCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Null dependencies are rejected at construction.
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Gets the command code.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Requests a device operation.
        /// Same as ActivateDeviceAsync (with legacy support of using WriteStatus as the request name)
        /// Same as ScriptAsync()
        /// </summary>
        /// <param name="requestType">the type of activation request</param>
        /// <returns>activation status response, 0 == no error</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DfuErrors> RequestOperationAsync(DfuRequestsV1 requestType)
        {
            // The request type is passed to the factory unchecked. The reply is returned as
            // DfuErrors, where 0 means no error, so a nonzero code is a device result, not an
            // exception.
            var command = _commandFactory.CreateCommand(requestType);
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
