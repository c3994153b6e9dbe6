using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// The schedule of the automatic gain acclimation steps at which a channel's gain rises by 2 dB. No
    /// schedule table is part of this source, so it holds no entry: no step raises the gain, and each
    /// channel keeps its starting offset.
    /// </summary>
    public class AutomaticGainAcclimationStepIncrementSchedule : IAutomaticGainAcclimationStepIncrementSchedule
    {
        private static AutomaticGainAcclimationStepIncrementSchedule _common;

        /// <summary>Shared instance, created lazily and thread-safely on first access.</summary>
        public static IAutomaticGainAcclimationStepIncrementSchedule Common => ThreadSafe.LazyInit(ref _common);

        public bool IncrementGainAtStep(int offset, int gainAcclimationStep) => false;
    }
}
