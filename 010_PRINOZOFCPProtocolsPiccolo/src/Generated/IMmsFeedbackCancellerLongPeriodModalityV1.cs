using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface definition for the Ex226_FB_canc_lft_model_V2 modality.
    /// The frame payload is not decoded here; readers get FrameBytes only.
    /// </summary>
    public interface IMmsFeedbackCancellerLongPeriodModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<byte> FrameBytes {get; }
        string ToString(bool includeFrames);
    }
}
