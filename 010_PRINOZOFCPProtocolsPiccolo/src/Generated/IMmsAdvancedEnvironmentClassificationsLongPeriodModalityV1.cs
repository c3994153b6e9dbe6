/*
 * A long-period advanced environment classification record whose frames stay as raw bytes, with
 * the header supplied by IMmsBaseModalityV1.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdvancedEnvironmentClassificationsLongPeriodModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
