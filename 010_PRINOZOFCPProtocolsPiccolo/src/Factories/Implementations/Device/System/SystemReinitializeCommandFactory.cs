/*
 * Builds the system sub-command that reinitializes the memory selected by an index. It sends that
 * index as a single payload byte and expects no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReinitV1 instead.", false)]
    public class SystemReinitializeCommandFactory
                                                  : DeviceSubCommandFactory,
                                                    ISystemReinitializeCommandFactory
    {
        public override byte CommandCode { get; } = 6;

        public override int CapabilityBitIndex { get; } = 6;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand CreateCommand(int memoryIndex)
        {
            // The 0 to 255 check makes the byte cast below lossless. An index of 256 or a negative
            // index throws instead of wrapping.
            memoryIndex.ThrowIfOutOfBounds(nameof(memoryIndex), byte.MinValue, byte.MaxValue);

            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            (byte)memoryIndex
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true);
        }
    }
}
