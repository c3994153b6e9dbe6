using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// A manual gain acclimation sub feature. Useful to differentiate between manual and automatic gain acclimation.
    /// </summary>
    public interface IManualGainAcclimationSubFeature
    {
        /// <summary>
        /// Gets the experience level.
        /// </summary>
        IAdjustment<GainExperience> ExperienceLevel { get; }

        /// <summary>
        /// Gets the experience level for the initial fit.
        /// </summary>
        IAdjustment<GainExperience> InitialFitExperienceLevel { get; }
    }
}
