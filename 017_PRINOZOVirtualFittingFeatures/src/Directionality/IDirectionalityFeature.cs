/*
 * Describes the directionality feature: per-preset access, device-wide switching and time-constant
 * adjustments, ear-to-ear enablement, and capability flags for high-frequency, synced and
 * Dnn-based directionality.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Directionality
{
    /// <summary>
    /// Definition of the parameters used in the Directionality feature.
    /// </summary>
    public interface IDirectionalityFeature : IHasFeaturePresets<IDirectionalityFeaturePreset>, IFeature
    {
        IAdjustment<int> DirectionalSwitching { get; }

        IAdjustment<int> DirectionalTimeConstant { get; }

        bool SupportsHighFrequencyDirectionality { get; }

        /// <summary>
        /// A read-only capability flag; unlike the adjustments, it cannot be changed through this
        /// interface.
        /// </summary>
        bool SupportsSyncOfDirectionalityAdjustments { get; }

        IAdjustment<bool> IsDirectionalityEarToEarEnabled { get; }

        bool SupportsDnnBasedDirectionality();
    }
}
