/*
 * Declares how to get a Piccolo command that stops an IMU sensor, chosen by ImuSensorType and
 * ImuSensorMode. Its response is typed as int.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.IntertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StopSensorModeRequestV1 instead.")]
    public interface IStopImuSensorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Unlike the start factory, this method takes no sample count, only type and mode.
        /// </summary>
        IPiccoloCommand<int> CreateCommand(ImuSensorType type, ImuSensorMode mode);
    }
}
