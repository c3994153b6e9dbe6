/*
 * A sleep monitor record whose typed frames report a posture and a stage as SleepPostures and
 * SleepStages enum values, with each frame serializable through GetBytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsSleepMonitorModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsSleepMonitorModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }

    public interface IMmsSleepMonitorModalityV1Frame
    {
        SleepPostures SleepPosture { get; }
        SleepStages SleepStage { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
