using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    #region Interfaces

    /// <summary>
    /// Interface for a an Automatic Gain Acclimation Step (AGA) increment schedule for controlling
    /// how frequently the AGA levels should change.
    /// </summary>
    public interface IAutomaticGainAcclimationStepIncrementSchedule
    {
        /// <summary>
        /// Gets a value indicating whether the AGA gain should be changed for the specified offset
        /// and AGA step.
        /// </summary>
        /// <param name="offset">The current value for the AGA gain offset.</param>
        /// <param name="gainAcclimationStep">The current AGA step.</param>
        /// <returns>True if the AGA gain should be changed; otherwise false.</returns>
        bool IncrementGainAtStep(int offset, int gainAcclimationStep);
    }

    #endregion
}
