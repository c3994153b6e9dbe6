/*
 * Contract for counting records available for one modality, either in total or starting from a
 * given sequence number.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
    public interface IMultimodalReadNumberOfRecordsAvailableCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<int> ReadNumberOfAvailableRecordsAsync(OperableModalityIdentifiers modalityIdentifier);

        /// <summary>
        /// This follows a try pattern: NumberOfRecords is nullable, so check Success before using
        /// the count instead of expecting an exception.
        /// </summary>
        Task<(bool Success, int? NumberOfRecords)> TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint startingSequenceNumber);
    }
}
