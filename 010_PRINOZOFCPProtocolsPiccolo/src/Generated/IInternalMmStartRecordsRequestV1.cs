/*
 * Declares a request that starts reading records for one modality. It carries flags for reading
 * from a sequence and for continuous responses, a 32-bit starting sequence number and a 16-bit
 * record count. It returns no data, so CreateCommand is typed to INullResponse.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalMmStartRecordsRequestV1Command : IIsSupportedCommand
    {
        Task StartRecordsRequestAsync(
            OperableModalityIdentifiers modalityIdentifier,
            bool readFromSequence,
            bool sendContinuousResponses,
            UInt32 startingSequenceNumber,
            UInt16 numberOfRecordsToRead);
        IPiccoloCommand<INullResponse> CreateCommand(
            OperableModalityIdentifiers modalityIdentifier,
            bool readFromSequence,
            bool sendContinuousResponses,
            UInt32 startingSequenceNumber,
            UInt16 numberOfRecordsToRead);
    }
}
