/*
 * Builds the Programming-service command that writes NFMI control flags, with no reply data
 * expected. The flags enum becomes a 16-bit value, which is sent high byte first after two leading
 * bytes.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiSetControlFlagsCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetControlFlagsV1 instead.")]
    public class NfmiSetControlFlagsCommandFactory : DeviceSubCommandFactory, INfmiSetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x04;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 4;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne,
            NfmiControlFlags controlFlags)
        {
            controlFlags.Sanitize();
            // Converts the enum to its 16-bit underlying value so it can be split into two bytes
            // below.
            var controlFlagsAsUshort = (ushort) controlFlags;

            // Layout is a fixed 0x03, then 1 or 0 from setCommandFlagsToOne, then the flags' high
            // and low bytes. For example, flags 0x0102 with the flag set to true go out as 03 01
            // 01 02.
            byte[] data =
            {
                0x03,
                Convert.ToByte(setCommandFlagsToOne),
                controlFlagsAsUshort.HighByte(),
                controlFlagsAsUshort.LowByte()
            };
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(data), true);
        }
    }
}
