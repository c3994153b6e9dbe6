/*
 * Builds the command that asks how one modality is sampled, sub-command 0x06 with capability bit
 * 6. CreateCommand sends the modality identifier as the single payload byte. DecodeResponse reuses
 * the generated MmGetModalityInformationV1Command decoder and turns its result into a sampling
 * type and an optional rate in hertz.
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
    /// <inheritdoc cref="IMultimodalReadModalityInformationCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityInformationV1 instead.")]
    public class MultimodalReadModalityInformationCommandFactory : DeviceSubCommandFactory, IMultimodalReadModalityInformationCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x06;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 6;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<(SamplingType, double? sampleRateInHertz)> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            // The identifier is cast to byte, so only its low 8 bits reach the payload.
            return new ExtendedPacketizationPiccoloCommand<(SamplingType, double?)>(PiccoloServiceType.Programming,
                GetSubCommandBytes(new[] { (byte)modalityIdentifier }), false, DecodeResponse);
        }

        /// <summary>
        /// Decoded as the generated modality-information response; an aperiodic modality has no rate.
        /// </summary>
        private static (SamplingType, double?) DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // The generated decoder also sets remainingBytes, so this method does no length checks
            // of its own.
            var response = MmGetModalityInformationV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes);
            // The generated sampling type is converted through byte into this library's
            // SamplingType, so the two enums must use the same numeric values.
            var samplingType = (SamplingType)(byte)response.SamplingType;
            // An aperiodic modality gets a null rate even if the reply carried one, which lets
            // callers test the rate for null instead of checking the type.
            return (samplingType, samplingType == SamplingType.Aperiodic ? (double?)null : response.SamplingRate);
        }
    }
}
