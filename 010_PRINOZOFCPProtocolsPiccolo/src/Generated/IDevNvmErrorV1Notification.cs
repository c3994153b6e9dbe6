/*
 * Reports an NVM error kind, its target id and a ushort count, plus the raw notification bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevNvmErrorV1Notification
    {
        NvmErrors Error { get; }
        NvmErrorTargetIdsV1 TargetId { get; }
        ushort Count { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
