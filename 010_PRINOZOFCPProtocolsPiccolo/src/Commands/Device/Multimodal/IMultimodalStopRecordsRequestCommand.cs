/*
 * Contract for stopping an ongoing records request for one modality. It is identified only by its
 * modality identifier.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV1 instead.")]
    public interface IMultimodalStopRecordsRequestCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier);
    }
}
