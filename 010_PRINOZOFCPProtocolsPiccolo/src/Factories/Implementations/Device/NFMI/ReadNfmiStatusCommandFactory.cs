/*
 * Builds the command that reads the NFMI status, sub-command 0x02 with capability bit 2.
 * CreateCommand attaches DecodeResponse, which lets the generated NfmiGetStatusV1Response parse
 * the reply and copies its six flags into an NfmiStatus.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="IReadNfmiStatusCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetStatusV1 instead.")]
    public class ReadNfmiStatusCommandFactory : DeviceSubCommandFactory, IReadNfmiStatusCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x02;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 2;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<NfmiStatus> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<NfmiStatus>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false, DecodeResponse);
        }

        /// <summary>
        /// Reply: a length byte, then the status flag byte (decoded as the generated status response does).
        /// </summary>
        private static NfmiStatus DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // How many bytes are consumed, and so what remainingBytes holds, is decided by the
            // generated parser; this method adds no checks.
            var s = NfmiGetStatusV1Response.FromBytes(responseFromAid, out remainingBytes);
            // The flags are passed by position, so their order must match the parameter order of
            // the NfmiStatus constructor.
            return new NfmiStatus(s.ready, s.packetDetectMode, s.inNetwork, s.streamTestMode, s.bootloaderMode, s.heldInReset);
        }
    }
}
