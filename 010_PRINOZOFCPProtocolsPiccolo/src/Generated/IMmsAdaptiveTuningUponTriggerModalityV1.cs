/*
 * An adaptive tuning record produced upon trigger: the shared V1 header plus raw frame bytes and a
 * ToString that can include frames.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsAdaptiveTuningUponTriggerModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
