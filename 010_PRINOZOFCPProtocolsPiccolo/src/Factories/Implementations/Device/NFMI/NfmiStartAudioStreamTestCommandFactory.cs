/*
 * Builds the NFMI command that starts an audio stream test, sub-command 0x0A with capability bit
 * 10. The caller's settings are packed into a fixed five-byte payload, and the reply carries no
 * data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiStartAudioStreamTestCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioStreamTestV1 instead.")]
    public class NfmiStartAudioStreamTestCommandFactory : DeviceSubCommandFactory, INfmiStartAudioStreamTestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0A;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 10;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int coilVoltage, int carrierFrequencyMultiplier, int id, bool isCreator, bool isBidirectionalStream)
        {
            // The five bytes, in order, are coil voltage, carrier frequency multiplier and id,
            // each cut to its low 8 bits. Then come the role (Creator when isCreator, otherwise
            // Joiner) and the stream type (Bidi or OneWay), both as the byte values of the
            // generated enums.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(new[] { (byte)coilVoltage, (byte)carrierFrequencyMultiplier, (byte)id, (byte)(isCreator ? NfmiStartAudioStreamTestRolesV1.Creator : NfmiStartAudioStreamTestRolesV1.Joiner), (byte)(isBidirectionalStream ? NfmiStartAudioStreamTestStreamTypesV1.Bidi : NfmiStartAudioStreamTestStreamTypesV1.OneWay) }), true);
        }
    }
}
