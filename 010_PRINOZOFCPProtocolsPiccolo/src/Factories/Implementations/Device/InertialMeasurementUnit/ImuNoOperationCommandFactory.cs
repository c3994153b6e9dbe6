/*
 * Builds the inertial measurement unit's no-operation device sub-command, whose reply has nothing
 * to decode. CommandCode and CapabilityBitIndex have no initialiser, so both stay at their default
 * of zero.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    /// <inheritdoc cref="IImuNoOperationCommandFactory"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.NoOpV1 instead.", false)]
    public class ImuNoOperationCommandFactory : DeviceSubCommandFactory, IImuNoOperationCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; }

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; }

        /// <inheritdoc />
        public Commands.IPiccoloCommand<Commands.INullResponse> CreateCommand()
        {
            // The null-response command type takes no decoder delegate. The third argument is
            // false, unlike the get-control-flags factory, which passes true.
            return new Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false);
        }

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;
    }
}
