using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData
{
    /// <summary>
    /// Sound class values read from the real-time data buffer.
    /// </summary>
    public interface IRealTimeSoundClassDataValues
    {
        double InputLevelInDbSpl { get; }

        RealTimeEnvironmentStates ActiveRealTimeEnvironments { get; }

        IReadOnlyList<double> GainPerChannel { get; }

        IReadOnlyList<double> EstimatedInputLevel { get; }
    }
}
