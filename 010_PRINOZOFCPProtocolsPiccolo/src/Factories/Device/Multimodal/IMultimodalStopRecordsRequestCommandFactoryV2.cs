/*
 * Declares how to get a Piccolo command that stops a records request for one modality. Its
 * response is typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV2 instead.")]
    public interface IMultimodalStopRecordsRequestCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The signature matches the stop factory above, but the two interfaces are separate types
        /// and neither inherits from the other.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier);
    }
}
