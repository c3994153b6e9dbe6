using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Services offered by the GainAcclimationFeature for Manual Gain Acclimation.
    /// </summary>
    public interface IManualGainAcclimationServiceAccess : IGainAcclimationSerialization
    {
        /// <summary>
        /// Gets the experience level.
        /// </summary>
        IAdjustment<GainExperience> ExperienceLevel { get; }
    }
}
