/*
 * Declares a request that takes a modality, an allRecords flag and a 32-bit starting sequence
 * number. Its reply gives a 16-bit NumberOfRecordsAvailable together with a SequencePresent flag.
 * CreateCommand builds the same request from the same three arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalMmGetNumberOfRecordsAvailableV1Command : IIsSupportedCommand
    {
        Task<IInternalMmGetNumberOfRecordsAvailableV1Response> GetNumberOfRecordsAvailableAsync(
            OperableModalityIdentifiers modalityIdentifier,
            bool allRecords,
            UInt32 startingSequenceNumber);
        IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> CreateCommand(
            OperableModalityIdentifiers modalityIdentifier,
            bool allRecords,
            UInt32 startingSequenceNumber);
    }

    public interface
        IInternalMmGetNumberOfRecordsAvailableV1Response
    {
        bool SequencePresent { get; }
        UInt16 NumberOfRecordsAvailable { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
