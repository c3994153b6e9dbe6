/*
 * Builds the IMU command that refreshes the auto-sleep timeout: sub-command 7 of the inertial
 * measurement unit device commands, sent with no input bytes, with its reply decoded as
 * INullResponse and CapabilityBitIndex equal to the command code.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1 instead.")]
    public class ImuRefreshAutoSleepTimeoutCommandFactory : DeviceSubCommandFactory, IImuRefreshAutoSleepTimeoutCommandFactory
    {
        public override byte CommandCode { get; } = 7;

        public override int CapabilityBitIndex { get; } = 7;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No parameters, so every call builds an identical command from the fixed codes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                                                                           GetSubCommandBytes(),
                                                                           false);
        }
    }
}
