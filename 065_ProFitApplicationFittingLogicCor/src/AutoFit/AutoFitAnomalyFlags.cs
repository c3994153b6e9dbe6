using System;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
    /// <summary>
    /// A byte of flags, so several anomalies can be reported together. For example, wear plus leak
    /// gives 3.
    /// </summary>
    [Flags]
    public enum AutoFitAnomalyFlags : byte
    {
        /// <summary>
        /// No Error
        /// </summary>
        None = 0,

        /// <summary>
        /// The hearing aid detected that it was not being worn.
        /// </summary>
        WearDetection = 1,

        /// <summary>
        /// The hearing aid detected a leak in the seal of the earmold/tip.
        /// </summary>
        LeakDetection = 2,

        /// <summary>
        /// The hearing aid reported the measurement as unreliable.
        /// </summary>
        UnreliableMeasurement = 4,
    }
}
