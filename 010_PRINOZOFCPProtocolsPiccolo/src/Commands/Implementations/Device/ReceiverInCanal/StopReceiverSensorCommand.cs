/*
 * Stops a receiver sensor, identified by type and mode, by executing a factory-built command and
 * returning the integer result from the processor. It mirrors the start command but takes no
 * sample count.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.ReceiverInCanal;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.ReceiverInCanal
{
    ///<inheritdoc cref="IStopReceiverSensorCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.")]
    public class StopReceiverSensorCommand : IStopReceiverSensorCommand
    {
        /// <summary>
        /// No assignment appears in this class; both fields must be supplied externally before any
        /// member is called.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IStopReceiverSensorCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
                => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="IStopReceiverSensorCommand.StopReceiverSensorAsync" />
        public async Task<int> StopReceiverSensorAsync(ReceiverSensorType type, ReceiverSensorMode mode)
        {
            // Type and mode are forwarded unchanged to the factory, which builds the stop command.
            var command = _commandFactory.CreateCommand(type, mode);
            // Returns the processor's integer result unchanged after awaiting it.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
