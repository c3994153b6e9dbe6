/*
 * Builds the command that reads the modality identifier capabilities, sub-command 0x05 with
 * capability bit 5, and returns the reply as a set of ints.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalReadModalityIdentifierCapabilitiesCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1 instead.")]
    public class MultimodalReadModalityIdentifierCapabilitiesCommandFactory : DeviceSubCommandFactory, IMultimodalReadModalityIdentifierCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x05;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 5;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // No payload is sent. Decoding the reply into the set belongs to
            // ExtendedPacketizationPiccoloCommandReturningSetOfInts, the same class the NFMI
            // capabilities reader uses, so this factory has no DecodeResponse of its own.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
        }
    }
}
