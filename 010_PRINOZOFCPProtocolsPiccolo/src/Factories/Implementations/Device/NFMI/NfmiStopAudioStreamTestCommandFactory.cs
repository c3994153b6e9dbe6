/*
 * Builds the NFMI command that stops the audio stream test, sub-command 0x0B with capability bit
 * 11. It has no parameters and its reply carries no data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiStopAudioStreamTestCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StopAudioStreamTestV1 instead.")]
    public class NfmiStopAudioStreamTestCommandFactory : DeviceSubCommandFactory, INfmiStopAudioStreamTestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0B;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 11;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // The start command carries five payload bytes; this stop command passes none to
            // GetSubCommandBytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true);
        }
    }
}
