/*
 * Builds the system reset sub-command over the Programming service; it has no payload beyond the
 * sub-command bytes and no response data.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetV1 instead.", false)]
    public class SystemResetCommandFactory
                                           : DeviceSubCommandFactory,
                                             ISystemResetCommandFactory
    {
        public override byte CommandCode { get; } = 5;

        public override int CapabilityBitIndex { get; } = 5;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand CreateCommand()
        {
            // GetSubCommandBytes gets no argument here, so only the command code and command type
            // set above shape the bytes sent.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    true);
        }
    }
}
