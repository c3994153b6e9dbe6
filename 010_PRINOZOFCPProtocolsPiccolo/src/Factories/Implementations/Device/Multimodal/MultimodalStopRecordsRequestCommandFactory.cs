/*
 * Builds the first version of the multimodal stop-records-request sub-command, using command code
 * 0x09 and capability bit 9. Its payload is a single modality byte, and the reply is not decoded.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalStopRecordsRequestCommandFactory"/>
	[global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV1 instead.", false)]
    public class MultimodalStopRecordsRequestCommandFactory : DeviceSubCommandFactory, IMultimodalStopRecordsRequestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x09;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 9;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            // The payload is just the modality, with no version byte, unlike the V2 stop factory.
            var subCommandBytes = new[]
            {
                (byte)modalityIdentifier
            };

            // The null-response command type means no decoder is supplied, and the third argument
            // is false.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(subCommandBytes), false);
        }
    }
}
