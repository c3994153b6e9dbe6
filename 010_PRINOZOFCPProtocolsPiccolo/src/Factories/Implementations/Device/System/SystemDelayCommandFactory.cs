/*
 * Builds a Programming-service command that makes the device wait for a given number of
 * milliseconds. The delay is sent as a two-byte value, high byte first.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.DelayV1 instead.")]
    public class SystemDelayCommandFactory : DeviceSubCommandFactory, ISystemDelayCommandFactory
    {
        public IPiccoloCommand<INullResponse> CreateCommand(int delayInMilliseconds)
        {
            // Values outside 0–65535 throw before the cast, so the cast never truncates.
            var delayMs = (ushort)delayInMilliseconds.ThrowIfOutOfBounds(nameof(delayInMilliseconds), ushort.MinValue, ushort.MaxValue);

            // For example, 1000 ms is 0x03E8, which is sent as 03 E8.
            var delay = new[] { delayMs.HighByte(), delayMs.LowByte() };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(delay), true);
        }

        public override byte CommandCode { get; } = 0x0B;
        public override int CapabilityBitIndex { get; } = 0x0B;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;
    }
}
