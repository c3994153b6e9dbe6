/*
 * Contract for asking the device to start delivering records for one modality, either continuously
 * or for a bounded count.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV1 instead.")]
    public interface IMultimodalStartRecordsRequestCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// startingSequenceNumber is nullable, so a request may omit a start point. The
        /// cancellation token defaults to none.
        /// </summary>
        Task RequestRecordsContinuousAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber,
            global::System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// numberOfRecordsToRead is also nullable, so the count may be left unspecified.
        /// </summary>
        Task RequestRecordsNonContinuousAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber,
            int? numberOfRecordsToRead,
            global::System.Threading.CancellationToken cancellationToken = default);
    }
}
