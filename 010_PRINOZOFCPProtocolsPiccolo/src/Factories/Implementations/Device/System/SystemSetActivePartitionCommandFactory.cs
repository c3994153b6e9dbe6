/*
 * Builds the system sub-command that selects the active boot partition. It range-checks the
 * partition and sends it as a single payload byte, returning a command with no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetBootPartitionV1 instead.", false)]
    public class SystemSetActivePartitionCommandFactory
                                                        : DeviceSubCommandFactory,
                                                          ISystemSetActivePartitionCommandFactory
    {
        public override byte CommandCode => 14;

        public override int CapabilityBitIndex => 14;

        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        /// <summary>
        /// Only partition values 1 through 3 pass the check below; 0 or anything above 3 throws.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(BootPartition partition)
        {
            ((int)partition).ThrowIfOutOfBounds(
                    nameof(partition),
                    1,
                    3);

            // The single payload byte is the partition's enum value. No count byte precedes it,
            // unlike the multi-byte payloads in the reboot and control-flag commands.
            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            (byte) partition
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true);
        }
    }
}
