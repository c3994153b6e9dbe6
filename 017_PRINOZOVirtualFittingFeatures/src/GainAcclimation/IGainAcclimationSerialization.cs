using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// Provides access to parameter serialization for the gain acclimation feature.
    /// </summary>
    public interface IGainAcclimationSerialization
    {
        /// <summary>
        /// Serializes the parameters used by Gain Acclimation that need to be copied for a Target Match.
        /// </summary>
        /// <returns>The gain acclimation feature params.</returns>
        ReadOnlyModeledInstrumentValues SerializeForTargetMatch();
    }
}
