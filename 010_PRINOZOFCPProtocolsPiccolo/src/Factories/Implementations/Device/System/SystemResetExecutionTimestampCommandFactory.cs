/*
 * Builds the system sub-command that resets the device's execution timestamp; it has no payload
 * beyond the sub-command bytes and returns a command with no response data.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetTimestampV1 instead.", false)]
    public class SystemResetExecutionTimestampCommandFactory
                                                             : DeviceSubCommandFactory,
                                                               ISystemResetExecutionTimestampCommandFactory
    {
        public override byte CommandCode { get; } = 12;

        public override int CapabilityBitIndex { get; } = 12;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // With no argument to GetSubCommandBytes, the command code 12 and the System command
            // type are all that distinguish this command's bytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    true);
        }
    }
}
