/*
 * Settable holder for one set of real-time readings: broadband input level, active environment
 * states, per-band levels and estimated input levels.
 */
using System.Collections.Generic;

using PRINOZO.FCP.FirmwareServices.RealTimeData;

namespace PRINOZO.Fitting.Services.RealTime
{
    public class RealTimeData : IRealTimeData
    {
        public double InputLevelInDbSpl { get; set; }

        public RealTimeEnvironmentStates ActiveRealTimeEnvironments { get; set; }

        public IReadOnlyList<double> BandLevels { get; set; }

        public IReadOnlyList<double> EstimatedInputLevel { get; set; }
    }
}
