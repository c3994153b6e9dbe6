/*
 * Builds the NFMI command that starts an RSSI test, sub-command 0x08 with capability bit 8. It has
 * no parameters and its reply carries no data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiStartRssiTestCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartRssiTestV1 instead.")]
    public class NfmiStartRssiTestCommandFactory : DeviceSubCommandFactory, INfmiStartRssiTestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x08;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 8;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // Nothing is passed to GetSubCommandBytes, so the command carries no payload of its
            // own.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true);
        }
    }
}
