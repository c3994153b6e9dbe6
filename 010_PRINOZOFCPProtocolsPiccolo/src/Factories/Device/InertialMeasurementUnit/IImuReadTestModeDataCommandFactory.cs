/*
 * Declares how to get a Piccolo command whose response is typed as ImuTestModeData. The command is
 * built from an accelerometer count and a gyroscope count.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.ReadTestModeDataV1 instead.")]
    public interface IImuReadTestModeDataCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract sets no range for either count, so any limits or checks come from the
        /// implementation.
        /// </summary>
        IPiccoloCommand<ImuTestModeData> CreateCommand(int accelerometerCount, int gyroscopeCount);
    }
}
