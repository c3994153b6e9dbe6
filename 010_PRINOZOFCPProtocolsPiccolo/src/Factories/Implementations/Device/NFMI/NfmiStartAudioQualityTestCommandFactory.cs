/*
 * Builds the NFMI command that starts an audio quality test over a given number of audio blocks,
 * sub-command 0x0C with capability bit 12. Its reply carries no data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiStartAudioQualityTestCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioQualityTestV1 instead.")]
    public class NfmiStartAudioQualityTestCommandFactory : DeviceSubCommandFactory, INfmiStartAudioQualityTestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0C;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 12;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int numberOfAudioBlocks)
        {
            // The block count is encoded by ToBigEndianBytes with a width of three bytes, so 1000
            // goes out as 00 03 E8.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(numberOfAudioBlocks.ToBigEndianBytes(3)), true);
        }
    }
}
