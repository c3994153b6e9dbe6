using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides an interface to an object that determines the necessary response alterations necessary to 
    /// ramp to a new level of gain acclimation.
    /// </summary>
    public interface IGainAcclimationChangeCalculator
    {
        /// <summary>
        /// Gets a spectrum representing the changes required to move two granularity positions from automatic
        /// gain acclimation progression based of the current experience level compared to the old level.
        /// </summary>
        /// <param name="oldLevel">The old experience level.</param>
        /// <param name="newLevel">The new experience level.</param>
        /// <returns>A Spectrum representing the delta, if present, between the old Experience level and the new
        /// level at the granularity of a positions in the environment. Returns null if no change is required.</returns>
        Spectrum GetTwoDecibelGranularityPositionChangeSpectrum(GainExperience oldLevel, GainExperience newLevel);
    }
}
