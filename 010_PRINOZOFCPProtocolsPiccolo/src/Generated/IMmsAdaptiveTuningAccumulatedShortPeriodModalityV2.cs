/*
 * The read-only view of a short-period accumulated adaptive tuning record, version 2. It declares
 * the same header members as IMmsBaseModalityV1 without inheriting from it, so code written
 * against the base interface cannot accept it.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdaptiveTuningAccumulatedShortPeriodModalityV2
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
