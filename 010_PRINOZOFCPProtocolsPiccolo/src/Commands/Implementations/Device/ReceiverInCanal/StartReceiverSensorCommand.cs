/*
 * Starts a receiver sensor by passing sensor type, mode and sample count to the factory and
 * executing the resulting command. It returns the integer that the processor produces for that
 * command, without changing it.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.ReceiverInCanal;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.ReceiverInCanal
{
    ///<inheritdoc cref="IStartReceiverSensorCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.")]
    public class StartReceiverSensorCommand : IStartReceiverSensorCommand
    {
        /// <summary>
        /// Both are set from outside the class through the [NeedsDependency] marker, since no
        /// constructor or method here assigns them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly IStartReceiverSensorCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
                => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="IStartReceiverSensorCommand.StartReceiverSensorAsync" />
        public async Task<int> StartReceiverSensorAsync(ReceiverSensorType type, ReceiverSensorMode mode, int numberOfSamples)
        {
            // The arguments are forwarded unchanged; checking numberOfSamples, for example against
            // zero or negative values, is left to the factory.
            var command = _commandFactory.CreateCommand(type, mode, numberOfSamples);
            // The int result comes straight from the processor for this command.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
