/*
 * Declares how to get a Piccolo command that starts a receiver sensor for a given type, mode and
 * sample count. Its response is typed as a plain int.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.ReceiverInCanal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StartHeartRateSensorContinuousModeRequestV1 instead.")]
    public interface IStartReceiverSensorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract puts no bound on numberOfSamples. What the returned int means is set by the
        /// command implementation.
        /// </summary>
        IPiccoloCommand<int> CreateCommand(ReceiverSensorType type, ReceiverSensorMode mode, int numberOfSamples);
    }
}
