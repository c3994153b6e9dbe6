/*
 * Declares a real-time snapshot holding an overall input level, the active environment states, and
 * band levels and estimated input levels as read-only lists.
 */
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.RealTimeData;

namespace PRINOZO.Fitting.Services.RealTime
{
    public interface IRealTimeData
    {
        double InputLevelInDbSpl { get; }

        RealTimeEnvironmentStates ActiveRealTimeEnvironments { get; }

        IReadOnlyList<double> BandLevels { get; }

        IReadOnlyList<double> EstimatedInputLevel { get; }
    }
}
