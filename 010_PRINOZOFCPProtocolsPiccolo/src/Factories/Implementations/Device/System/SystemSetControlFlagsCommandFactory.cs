/*
 * Builds the system sub-command that sets or clears device control flags. The payload packs a
 * set-or-clear choice and a 16-bit flag mask, and the command returns no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetControlFlagsV1b instead.", false)]
    public class SystemSetControlFlagsCommandFactory
                                                     : DeviceSubCommandFactory,
                                                       ISystemSetControlFlagsCommandFactory
    {
        public override byte CommandCode { get; } = 4;

        public override int CapabilityBitIndex { get; } = 4;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, SystemControlFlags controlFlags)
        {
            controlFlags.Sanitize();

            var capturedControlFlags = (ushort)controlFlags;

            // The payload is the count 3 followed by the three bytes it counts: the set/clear
            // choice as 1 or 0, then the 16-bit flags high byte first. For example, flags 0x0102
            // with true give 03 01 01 02.
            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            3,
                                            Convert.ToByte(setCommandFlagsToOne),
                                            capturedControlFlags.HighByte(),
                                            capturedControlFlags.LowByte()
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true);
        }
    }
}
