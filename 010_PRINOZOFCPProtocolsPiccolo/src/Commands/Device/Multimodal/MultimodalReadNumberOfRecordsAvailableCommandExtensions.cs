using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    /// <summary>
    /// Extensions for Multimodal Read Number Of Records Available.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
    public static class MultimodalReadNumberOfRecordsAvailableCommandExtensions
    {
        /// <summary>Reads the number of available records from the provided record sequence number.</summary>
        /// <param name="command">        The command.</param>
        /// <param name="modalityIdentifier">Modality to read from.</param>
        /// <param name="startingSequenceNumber">The starting sequence number.</param>
        /// <returns>The number of records available starting from the provided sequence number.</returns>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
        public static async Task<int> ReadNumberOfAvailableRecordsFromSequenceNumberAsync(this IMultimodalReadNumberOfRecordsAvailableCommand command, Generated.OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
        {
            (bool recordAvailable, int? numberOfRecords) = await command.TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(modalityIdentifier, startingSequenceNumber).ConfigureAwait(false);
            // The Try call reports a missing starting sequence number through this flag, so it is
            // turned into an exception here rather than returned as a count.
            if (!recordAvailable)
            {
                throw new InvalidOperationException("The requested starting sequence number is not present on the device.");
            }

            // Read only after the flag check, since the count is only used when a record was
            // reported at that sequence number.
            return numberOfRecords.Value;
        }
    }
}
