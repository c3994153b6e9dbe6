/*
 * Same member signature as IMultimodalStopRecordsRequestCommand. A single method in a class can
 * therefore implement both interfaces.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV2 instead.")]
    public interface IMultimodalStopRecordsRequestCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        Task StopRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier);
    }
}
