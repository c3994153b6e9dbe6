/*
 * Builds the multimodal read-capabilities device sub-command, using command code 0x01 and
 * capability bit 1. It also exposes the multimodal capability type. The reply is decoded by a
 * command type that yields a set of ints, so this factory has no decoder of its own.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IReadMultimodalCapabilitiesCommandFactory"/>
	[global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetCapabilitiesV1 instead.", false)]
	public class ReadMultimodalCapabilitiesCommandFactory : DeviceSubCommandFactory, IReadMultimodalCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x01;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 1;

        /// <inheritdoc />
        public CapabilityType CapabilityType => CapabilityType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // With no payload argument, only the framing bytes from the base class are used.
            var subCommandBytes = GetSubCommandBytes();

            // The set-of-ints command type parses the reply, and the third argument is false.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, subCommandBytes, false);
        }
    }
}
