/*
 * Declares a command that checks a memory region, given a MemoryTargetIdsV1 space, a 32-bit length
 * and a 32-bit address, and returns a 16-bit result. Note that the length comes before the address
 * in the argument order.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalSysCheckMemoryV1Command : IIsSupportedCommand
    {
        Task<UInt16> CheckMemoryAsync(
            MemoryTargetIdsV1 spaceId,
            UInt32 length,
            UInt32 address);
        IPiccoloCommand<UInt16> CreateCommand(
            MemoryTargetIdsV1 spaceId,
            UInt32 length,
            UInt32 address);
    }
}
