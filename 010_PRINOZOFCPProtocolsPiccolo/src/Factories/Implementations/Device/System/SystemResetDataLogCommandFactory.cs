/*
 * Builds the system sub-command that resets the device's data log; it has no payload beyond the
 * sub-command bytes and returns a command with no response data.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetDataLogV1 instead.", false)]
    public class SystemResetDataLogCommandFactory
                                                  : DeviceSubCommandFactory,
                                                    ISystemResetDataLogCommandFactory
    {
        public override byte CommandCode { get; } = 25;

        public override int CapabilityBitIndex { get; } = 25;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // With no argument to GetSubCommandBytes, the command code 25 and the System command
            // type are all that distinguish this command's bytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    true);
        }
    }
}
