/*
 * Builds the system sub-command that enables or disables one device subsystem. It sends the
 * subsystem's ID and a 1 or 0 and returns a command with no response data.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetSubsystemV1 instead.", false)]
    public class SystemSetSubsystemCommandFactory
                                                 : DeviceSubCommandFactory,
                                                   ISystemSetSubsystemCommandFactory
    {
        public override byte CommandCode { get; } = 7;

        public override int CapabilityBitIndex { get; } = 7;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand(DeviceCommandType subsystem, bool enable)
        {
            // Passing System throws before any bytes are built; every other subsystem value is
            // accepted.
            if (subsystem == DeviceCommandType.System)
            {
                throw new InvalidOperationException("Cannot enable or disable the 'System' sub-system.");
            }

            var boolAsByte = Convert.ToByte(enable);

            // The payload is the subsystem's ID from GetSubsytemId, then 1 to enable or 0 to
            // disable.
            var cmdWithoutSubcmdBytes = new byte[]
                                        {
                                            subsystem.GetSubsytemId(),
                                            boolAsByte
                                        };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true);
        }
    }
}
