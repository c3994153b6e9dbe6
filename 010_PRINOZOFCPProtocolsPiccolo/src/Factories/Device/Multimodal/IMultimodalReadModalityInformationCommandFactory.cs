/*
 * Declares how to get a Piccolo command that queries one OperableModalityIdentifiers value. Its
 * response pairs a SamplingType with a sample rate in hertz.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityInformationV1 instead.")]
    public interface IMultimodalReadModalityInformationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The rate is a double? and may be null. Callers should test it before doing arithmetic,
        /// such as turning the rate into a sample period.
        /// </summary>
        IPiccoloCommand<(SamplingType, double? sampleRateInHertz)> CreateCommand(OperableModalityIdentifiers modalityIdentifier);
    }
}
