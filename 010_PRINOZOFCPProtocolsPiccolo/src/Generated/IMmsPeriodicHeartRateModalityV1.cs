/*
 * A periodic heart rate record with typed frames, each holding a byte rate plus low-confidence and
 * immature flags; the frame interface duplicates the on-demand one member for member.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsPeriodicHeartRateModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsPeriodicHeartRateModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsPeriodicHeartRateModalityV1Frame
    {
        byte HeartRate { get; }
        bool LowConfidence { get; }
        bool Immature { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
