/*
 * Builds a no-operation command with no payload whose reply carries no data. Neither CommandCode
 * nor CapabilityBitIndex is given a value here, so both stay at their default of zero.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.NoOpV1 instead.")]
    public class SystemNoOperationCommandFactory : DeviceSubCommandFactory, ISystemNoOperationCommandFactory
    {
        public override byte CommandCode { get; }
        public override int CapabilityBitIndex { get; }
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
        }
    }
}
