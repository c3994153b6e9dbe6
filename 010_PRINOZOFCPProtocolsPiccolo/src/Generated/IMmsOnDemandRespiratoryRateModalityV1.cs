/*
 * An on-demand respiratory rate record whose frames carry the rate as a double, an invalid flag,
 * and a separate double validity value; both the frames and the record offer their own GetBytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsOnDemandRespiratoryRateModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsOnDemandRespiratoryRateModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsOnDemandRespiratoryRateModalityV1Frame
    {
        double RespiratoryRate { get; }
        bool Invalid { get; }
        double ValidityValue { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
