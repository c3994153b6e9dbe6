/*
 * Declares how to get a Piccolo command that stops a receiver sensor, chosen by ReceiverSensorType
 * and ReceiverSensorMode. Its response is typed as int.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.ReceiverInCanal;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.ReceiverInCanal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.StopHeartRateSensorContinuousModeRequestV1 instead.")]
    public interface IStopReceiverSensorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// This method takes no sample count, only the type and mode that select the sensor.
        /// </summary>
        IPiccoloCommand<int> CreateCommand(ReceiverSensorType type, ReceiverSensorMode mode);
    }
}
