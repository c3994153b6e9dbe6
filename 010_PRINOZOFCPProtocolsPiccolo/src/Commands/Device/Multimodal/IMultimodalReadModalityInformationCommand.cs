/*
 * Contract for reading how one modality samples its data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityInformationV1 instead.")]
    public interface IMultimodalReadModalityInformationCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The nullable double holds a rate or a period depending on the returned SamplingType, and
        /// it may be null.
        /// </summary>
        Task<(SamplingType SamplingType, double? SamplingRateOrPeriod)> ReadModalityInformationAsync(OperableModalityIdentifiers modalityIdentifier);
    }
}
