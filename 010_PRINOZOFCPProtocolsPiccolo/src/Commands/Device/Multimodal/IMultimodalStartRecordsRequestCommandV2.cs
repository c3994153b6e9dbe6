/*
 * Same start-records contract as IMultimodalStartRecordsRequestCommand, with the same nullable
 * start point, optional record count and defaulted cancellation token. Here both methods return an
 * int result instead of a bare Task, so callers can inspect the outcome of each request.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    /// <summary>
    /// The Obsolete message points callers to the V2 start-records service method.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV2 instead.")]
    public interface IMultimodalStartRecordsRequestCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <returns>Result</returns>
        Task<int> RequestRecordsContinuousAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber,
            global::System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Result</returns>
        Task<int> RequestRecordsNonContinuousAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint? startingSequenceNumber,
            int? numberOfRecordsToRead,
            global::System.Threading.CancellationToken cancellationToken = default);
    }
}
