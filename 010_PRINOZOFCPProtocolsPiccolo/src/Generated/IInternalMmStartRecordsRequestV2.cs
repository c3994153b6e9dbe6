/*
 * Declares the second version of the start-records request. It takes the same five arguments as
 * V1, but where V1 returns nothing it returns a reply holding an MmErrorCodes return code and a
 * RequestId byte.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalMmStartRecordsRequestV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// Only this async form takes a CancellationToken, which defaults to none, and
        /// CreateCommand has no token parameter, so a token can be supplied only when awaiting
        /// through this method.
        /// </summary>
        Task<IInternalMmStartRecordsRequestV2Response> StartRecordsRequestAsync(
            OperableModalityIdentifiers modalityIdentifier,
            bool readFromSequence,
            bool sendContinuousResponses,
            UInt32 startingSequenceNumber,
            UInt16 numberOfRecordsToRead,
            CancellationToken cancellationToken = default(CancellationToken));
        IPiccoloCommand<IInternalMmStartRecordsRequestV2Response> CreateCommand(
            OperableModalityIdentifiers modalityIdentifier,
            bool readFromSequence,
            bool sendContinuousResponses,
            UInt32 startingSequenceNumber,
            UInt16 numberOfRecordsToRead);
    }

    public interface
        IInternalMmStartRecordsRequestV2Response
    {
        MmErrorCodes ReturnCode { get; }
        byte RequestId { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
