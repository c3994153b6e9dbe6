/*
 * Builds the multimodal set-control-flags device sub-command. The payload is 0x03, a byte for the
 * setCommandFlagsToOne choice, then the 16-bit flags. The command yields no decoded reply.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalSetControlFlagsCommandFactory" />
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.SetControlFlagsV1 instead.", false)]
	public class MultimodalSetControlFlagsCommandFactory : DeviceSubCommandFactory, IMultimodalSetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x04;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 4;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, MultimodalControlFlags controlFlags)
        {
            EnumExtensions.Sanitize(controlFlags);
            // The flags enum is narrowed to 16 bits, which then become two payload bytes.
            var flags = (ushort)controlFlags;

            // For true and flags 0x0102, the payload is 03 01 01 02, with the high byte before the
            // low byte.
            var subCommandBytes = new[]
            {
                (byte)0x03,
                Convert.ToByte(setCommandFlagsToOne),
                flags.HighByte(),
                flags.LowByte()
            };

            // The third argument is true here, as in the inertial measurement unit
            // get-control-flags factory.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming, GetSubCommandBytes(subCommandBytes), true);
        }
    }
}
