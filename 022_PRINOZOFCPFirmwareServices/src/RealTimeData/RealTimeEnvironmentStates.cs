using System;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData
{
    /// <summary>
    /// The environment adaptation status the device reports, one bit per active environment.
    /// </summary>
    [Flags]
    public enum RealTimeEnvironmentStates
    {
        None = 0
    }
}
