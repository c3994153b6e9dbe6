/*
 * Builds the system sub-command that reboots the device with a chosen boot mode and boot
 * partition, returning a command with no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.RebootV1 instead.", false)]
    public class SystemRebootCommandFactory
                                            : DeviceSubCommandFactory,
                                              ISystemRebootCommandFactory
    {
        public override byte CommandCode { get; } = 10;

        public override int CapabilityBitIndex { get; } = 10;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        /// <summary>
        /// Only bootPartition is range-checked, to 0 through 2. bootMode is sent as its enum value
        /// cast to a byte.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(BootMode bootMode,
                                                            BootPartition bootPartition)
        {
            ((int) bootPartition).ThrowIfOutOfBounds(
                    nameof(bootPartition),
                    0,
                    2);

            // The payload is the count 2 followed by the two bytes it counts, mode then partition.
            // For example, partition 1 gives 02, the mode byte, 01.
            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            2,
                                            (byte) bootMode,
                                            (byte) bootPartition
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true);
        }
    }
}
