using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Access to services provided by <see cref="GainAcclimationFeature"/>
    /// </summary>
    /// <remarks>
    /// This interface provides access to the metadata about <see cref="IModelInputGainAcclimationReduction"/> and provides methods to
    /// update the model when the inputs change.
    /// </remarks> 
    public interface IGainAcclimationServiceAccess : IFeature, IGainAcclimationSerialization
    {
        /// <summary>
        /// Gets an instance of the Manual Gain Acclimation service API.
        /// </summary>
        IManualGainAcclimationServiceAccess ManualGainAcclimationServiceAccess { get; }

        /// <summary>
        /// Gets an instance of the Automatic Gain Acclimation service API.
        /// </summary>
        IAutomaticGainAcclimationServiceAccess AutomaticGainAcclimationServiceAccess { get; }
    }
}
