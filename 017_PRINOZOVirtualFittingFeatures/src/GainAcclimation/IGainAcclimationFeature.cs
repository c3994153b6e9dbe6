using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Gain Acclimation feature encapsulates Manual and Automatic gain acclimation. 
    /// </summary>
    public interface IGainAcclimationFeature : IFeature
    {
        /// <summary>
        /// Gets a value indicating whether this instance is in automatic mode.
        /// </summary>
        bool IsInAutomaticMode { get; }

        /// <summary>
        /// Gets an instance of manual gain acclimation.
        /// </summary>
        IManualGainAcclimationSubFeature ManualGainAcclimation { get; }

        /// <summary>
        /// Gets an instance of automatic gain acclimation.
        /// </summary>
        IAutomaticGainAcclimationSubFeature AutomaticGainAcclimation { get; }
    }
}
