/*
 * Declares a command that copies memory between two CopyMemoryTargetIdsV1 spaces, given a 32-bit
 * length followed by the source and target addresses. It returns no data, so CreateCommand is
 * typed to INullResponse.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalSysCopyMemoryV1Command : IIsSupportedCommand
    {
        Task CopyMemoryAsync(
            CopyMemoryTargetIdsV1 sourceId,
            CopyMemoryTargetIdsV1 targetId,
            UInt32 length,
            UInt32 sourceAddress,
            UInt32 targetAddress);
        IPiccoloCommand<INullResponse> CreateCommand(
            CopyMemoryTargetIdsV1 sourceId,
            CopyMemoryTargetIdsV1 targetId,
            UInt32 length,
            UInt32 sourceAddress,
            UInt32 targetAddress);
    }
}
