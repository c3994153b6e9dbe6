/*
 * Builds the Programming-service command that sends a certificate length to the radio as a 16-bit
 * value, with no reply data expected.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
     /// <inheritdoc cref="IRadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory" />
    public class RadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory : DeviceSubCommandFactory,
        IRadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int certificateLength)
        {
            // The length is checked against 1 to ushort.MaxValue before the cast. Zero, negatives
            // and values above 65535 are refused instead of wrapping.
            var length = (ushort) certificateLength.ThrowIfOutOfBounds(nameof(certificateLength), 1, ushort.MaxValue);

            // Sent high byte first: a length of 1200 (0x04B0) goes out as 04, B0.
            byte[] data = {length.HighByte(), length.LowByte()};
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(data), true);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x0A;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 10;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
    }
}
