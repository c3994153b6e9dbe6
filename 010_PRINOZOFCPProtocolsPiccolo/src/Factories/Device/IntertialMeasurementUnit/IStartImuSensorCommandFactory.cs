/*
 * Declares how to get a Piccolo command that starts an IMU sensor for a given type, mode and
 * sample count. Its response is typed as a plain int.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.IntertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.StartSensorModeRequestV1 instead.")]
    public interface IStartImuSensorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract puts no bound on numberOfSamples. The int result carries no meaning at this
        /// level, so read it as the implementation defines it.
        /// </summary>
        IPiccoloCommand<int> CreateCommand(ImuSensorType type, ImuSensorMode mode, int numberOfSamples);
    }
}
