/*
 * Builds a Programming-service command with no payload that asks the device to clear an exception.
 * The reply carries no data, so no decoder is supplied.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ClearExceptionV1 instead.")]
    public class SystemClearExceptionCommandFactory : DeviceSubCommandFactory, ISystemClearExceptionCommandFactory
    {
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(), true);
        }

        /// <summary>
        /// The command code and capability bit index share the same value.
        /// </summary>
        public override byte CommandCode { get; } = 0x08;
        public override int CapabilityBitIndex { get; } = 0x08;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;
    }
}
