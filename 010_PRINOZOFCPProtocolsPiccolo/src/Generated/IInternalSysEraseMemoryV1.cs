/*
 * Declares a command that erases a memory region in an EraseMemoryTargetIdsV1 space, given a
 * 32-bit length followed by a 32-bit address, and returns no data.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalSysEraseMemoryV1Command : IIsSupportedCommand
    {
        Task EraseMemoryAsync(
            EraseMemoryTargetIdsV1 spaceId,
            UInt32 length,
            UInt32 address);
        IPiccoloCommand<INullResponse> CreateCommand(
            EraseMemoryTargetIdsV1 spaceId,
            UInt32 length,
            UInt32 address);
    }
}
