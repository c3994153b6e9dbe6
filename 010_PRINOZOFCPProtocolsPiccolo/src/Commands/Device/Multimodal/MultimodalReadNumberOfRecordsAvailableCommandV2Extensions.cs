using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    /// <summary>
    /// Extensions for Multimodal Read Number Of Records Available V2.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.")]
    public static class MultimodalReadNumberOfRecordsAvailableCommandV2Extensions
    {
        /// <summary>Reads the number of available records from the provided record sequence number.</summary>
        /// <param name="command">        The command.</param>
        /// <param name="modalityIdentifier">Modality to read from.</param>
        /// <param name="startingSequenceNumber">The starting sequence number.</param>
        /// <returns>The number of records available starting from the provided sequence number.</returns>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.")]
        public static async Task<(int numberOfRecords, int numberOfRecordsDropped)> ReadNumberOfAvailableRecordsFromSequenceNumberAsync(this IMultimodalReadNumberOfRecordsAvailableCommandV2 command, Generated.OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
        {
            (bool recordAvailable, int? numberOfRecords, int numberOfRecordsDropped) = await command.TryReadNumberOfAvailableRecordsFromSequenceNumberAsync(modalityIdentifier, startingSequenceNumber).ConfigureAwait(false);
            // Same rule as the V1 helper: a starting sequence number the device does not hold is
            // an error, not a count of zero.
            if (!recordAvailable)
            {
                throw new InvalidOperationException("The requested starting sequence number is not present on the device.");
            }

            // The dropped count is passed through as is, alongside the available count.
            return (numberOfRecords.Value, numberOfRecordsDropped);
        }
    }
}
