/*
 * An on-demand temperature record with typed frames. Each frame reports inner, outer and core
 * temperatures as doubles, plus an out-of-range flag and separate invalid flags for the inner and
 * outer readings; no invalid flag is declared for the core value.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsOnDemandTemperatureModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsOnDemandTemperatureModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsOnDemandTemperatureModalityV1Frame
    {
        double InnerTemperature { get; }
        double Frame1OuterTemperature { get; }
        double Frame1CoreTemperature { get; }
        bool OutOfRange { get; }
        bool InnerTemperatureInvalid { get; }
        bool OuterTemperatureInvalid { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
