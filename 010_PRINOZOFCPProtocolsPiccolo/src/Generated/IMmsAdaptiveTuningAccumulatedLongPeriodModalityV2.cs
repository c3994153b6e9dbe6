/*
 * The read-only view of a long-period accumulated adaptive tuning record, version 2. It repeats
 * the header members of IMmsBaseModalityV1 but does not inherit from it, so an implementation
 * cannot be passed where the base interface is expected.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdaptiveTuningAccumulatedLongPeriodModalityV2
    {
        bool LastAvailableRecord { get; }
        bool RecordToFollow { get; }
        bool Interrupted { get; }
        byte RequestId { get; }
        bool FirstFrameAfterPowerup { get; }
        bool DataVolatile { get; }
        byte BootCount { get; }
        uint SequenceNumber { get; }
        uint Timestamp { get; }
        ushort NumberOfValidFrames { get; }
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
        IReadOnlyList<byte> GetBytes();
    }
}
