/*
 * Second form of the record-count contract. It splits the available records between a closed file
 * and an open file.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.")]
    public interface IMultimodalReadNumberOfRecordsAvailableCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// It returns two counts where IMultimodalReadNumberOfRecordsAvailableCommand returns one
        /// int.
        /// </summary>
        Task<(int NumberOfRecordsInClosedFile, int NumberOfRecordsInOpenFile)> ReadNumberOfAvailableRecordsAsync(OperableModalityIdentifiers modalityIdentifier);

        /// <summary>
        /// It adds a non-nullable count of records following the current sequence number next to
        /// the nullable count from the given sequence number. Check Success before using the
        /// nullable count.
        /// </summary>
        Task<(bool Success, int? NumberOfRecordsFromSequenceNumber, int NumberOfRecordsFollowingCurrentSequenceNumber)> TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(
            OperableModalityIdentifiers modalityIdentifier,
            uint startingSequenceNumber);
    }
}
