/*
 * The upon-trigger variant of the multi-channel gain record; its frame payload is a read-only byte
 * list with no typed frame interface.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
