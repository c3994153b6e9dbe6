/*
 * Builds the command that reads the NFMI capability set, sub-command 0x01 with capability bit 1.
 * It also reports NearFieldMagneticInduction as its capability type and returns the reply as a set
 * of ints.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="IReadNfmiCapabilitiesCommandFactory"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetCapabilitiesV1 instead.", false)]
    public class ReadNfmiCapabilitiesCommandFactory : DeviceSubCommandFactory, IReadNfmiCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x01;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 1;

        /// <inheritdoc />
        public CapabilityType CapabilityType => CapabilityType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // No payload is sent. Turning the reply into the set is left to
            // ExtendedPacketizationPiccoloCommandReturningSetOfInts, just as for the multimodal
            // identifier capabilities.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
        }
    }
}
