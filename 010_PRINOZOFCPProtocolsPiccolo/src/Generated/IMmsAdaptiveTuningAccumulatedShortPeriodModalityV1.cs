/*
 * Adds raw frame bytes and a ToString overload that can include frames to the shared V1 record
 * header.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdaptiveTuningAccumulatedShortPeriodModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
