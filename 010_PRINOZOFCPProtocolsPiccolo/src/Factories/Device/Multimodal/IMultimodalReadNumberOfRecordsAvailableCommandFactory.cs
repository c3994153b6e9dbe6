/*
 * Declares two builders for commands that count available records of one modality: a direct form
 * and a try form that starts from a sequence number.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
    public interface IMultimodalReadNumberOfRecordsAvailableCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The direct form's response is a non-nullable int, so it always yields a count.
        /// </summary>
        IPiccoloCommand<int> CreateReadNumberOfAvailableRecordsCommand(OperableModalityIdentifiers modalityIdentifier);

        /// <summary>
        /// The try form returns a success flag with a nullable count. Check success first and treat
        /// the count as possibly null. The starting sequence number is a uint, so it cannot be
        /// negative.
        /// </summary>
        IPiccoloCommand<(bool success, int? numberOfRecordsAvailable)> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(
            OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber);
    }
}
