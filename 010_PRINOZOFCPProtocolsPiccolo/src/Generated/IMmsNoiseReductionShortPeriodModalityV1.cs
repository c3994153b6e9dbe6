/*
 * A short-period noise reduction record, identical in shape to the long-period and upon-trigger
 * variants.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsNoiseReductionShortPeriodModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
