/*
 * Builds the system sub-command that sets test-mode flags together with a test-mode response
 * payload length. It sends them in a three-byte payload and returns a command with no response
 * data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetTestModeV1b instead.", false)]
    public class SystemSetTestModeV1CommandFactory
                                                   : DeviceSubCommandFactory,
                                                     ISystemSetTestModeV1CommandFactory
    {
        public override byte CommandCode => 31;

        /// <summary>
        /// Unlike the other factories, the capability bit here is not the command code;
        /// AddressRange.GetBitCount computes it from 3 and 7.
        /// </summary>
        public override int CapabilityBitIndex => AddressRange.GetBitCount(3, 7);

        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand(SystemTestModeFlags flags,
                                                            int                 testModeResponsePayloadLength)
        {
            // Lengths from 0 to 15 are allowed; anything else throws before the value is cast to a
            // single byte.
            testModeResponsePayloadLength.ThrowIfOutOfBounds(
                    nameof(testModeResponsePayloadLength),
                    0,
                    15);

            var capturedFlags = (ushort)flags;

            // The payload is the count 2 followed by two bytes, and only the low byte of the
            // 16-bit flags is sent. Flags 0x0123 with length 4 give 02 23 04, so any flag in the
            // high byte is dropped.
            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            2,
                                            capturedFlags.LowByte(),
                                            (byte) testModeResponsePayloadLength
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    false);
        }
    }
}
