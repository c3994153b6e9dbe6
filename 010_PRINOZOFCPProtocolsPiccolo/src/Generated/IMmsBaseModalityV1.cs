/*
 * Defines the record header that the V1 modality interfaces extend: continuation and interruption
 * flags, request and boot context, a sequence number, a timestamp, the count of valid frames, and
 * GetBytes returning a read-only byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsBaseModalityV1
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
        IReadOnlyList<byte> GetBytes();
    }
}
