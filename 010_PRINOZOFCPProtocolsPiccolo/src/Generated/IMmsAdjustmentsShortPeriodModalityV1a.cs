/*
 * Variant 1a of the short-period adjustments record, declaring the same members as its V1
 * counterpart.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdjustmentsShortPeriodModalityV1a : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
