/*
 * Declares two builders for commands that count available records of one modality. Each response
 * also carries a maxCount, so callers get the available number and a maximum together.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.")]
    public interface IMultimodalReadNumberOfRecordsAvailableCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The tuple gives numberAvailable and maxCount as plain ints, neither of them nullable.
        /// </summary>
        IPiccoloCommand<(int numberAvailable, int maxCount)> CreateReadNumberOfAvailableRecordsCommand(OperableModalityIdentifiers modalityIdentifier);

        /// <summary>
        /// Check success before using numberOfRecordsAvailable, which may be null. maxCount is a
        /// plain int and is present either way. The starting sequence number is a uint.
        /// </summary>
        IPiccoloCommand<(bool success, int? numberOfRecordsAvailable, int maxCount)> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(
            OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber);
    }
}
