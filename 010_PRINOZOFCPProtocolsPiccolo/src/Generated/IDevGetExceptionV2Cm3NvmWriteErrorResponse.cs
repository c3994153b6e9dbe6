/*
 * Exposes the address, memory space id and retry count of an NVM write error, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2Cm3NvmWriteErrorResponse
    {
        uint Address { get; }
        MemoryTargetIdsV1 SpaceId { get; }
        ushort Retries { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
