/*
 * Declares the second version of the record-count request, which takes the same modality,
 * allRecords flag and starting sequence number as V1. Its reply adds an MmErrorCodes return code
 * and a 32-bit NewestSequenceNumber to the SequencePresent flag and the 16-bit count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalMmGetNumberOfRecordsAvailableV2Command : IIsSupportedCommand
    {
        Task<IInternalMmGetNumberOfRecordsAvailableV2Response> GetNumberOfRecordsAvailableAsync(
            OperableModalityIdentifiers modalityIdentifier,
            bool allRecords,
            UInt32 startingSequenceNumber);
        IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> CreateCommand(
            OperableModalityIdentifiers modalityIdentifier,
            bool allRecords,
            UInt32 startingSequenceNumber);
    }

    public interface
        IInternalMmGetNumberOfRecordsAvailableV2Response
    {
        MmErrorCodes ReturnCode { get; }
        bool SequencePresent { get; }
        UInt16 NumberOfRecordsAvailable { get; }
        UInt32 NewestSequenceNumber { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
