/*
 * Version 2 of the upon-trigger adaptive tuning record declares the header members itself instead
 * of inheriting IMmsBaseModalityV1. C# does not treat matching members as a shared interface, so
 * callers that need both versions must handle the two types separately.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdaptiveTuningUponTriggerModalityV2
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
