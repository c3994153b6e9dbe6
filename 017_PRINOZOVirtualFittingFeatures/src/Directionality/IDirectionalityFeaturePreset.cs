/*
 * Describes one preset's directionality. Mode, plus, low-frequency roll-off, immersion, Dnn
 * directionality and Dnn spatial awareness are adjustments. Motion adaptation and Dnn eligibility
 * are read-only flags. Two operations turn Dnn directionality off or return it to its default.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Directionality
{
    /// <summary>
    /// Definition of the parameters used in the Directionality preset feature.
    /// </summary>
    public interface IDirectionalityFeaturePreset : IFeaturePreset, IHasPresetIndex
    {
        IAdjustment<DirectionalityMode> DirectionalityMode { get; }

        IAdjustment<bool> IsDirectionalityPlusEnabled { get; }

        IAdjustment<LowFrequencyRollOffMode> LowFrequencyRollOffMode { get; }

        IAdjustment<bool> IsImmersionDirectionalityEnabled { get; }
        /// <summary>
        /// Read-only here; this interface changes Dnn directionality through
        /// DisableDnnDirectionality and ResetDnnDirectionalityToDefaultPosition.
        /// </summary>
        IReadOnlyAdjustment<bool> DnnBasedDirectionalityEnabled { get; }

        IAdjustment<bool> IsDnnBasedSpatialAwarenessEnabled { get; }

        bool MotionAdaptationEnabled { get; }

        bool HasMotionAdaptation { get; }

        bool IsThisPresetEligibleForDnnDirectionality { get; }

        void DisableDnnDirectionality();

        void ResetDnnDirectionalityToDefaultPosition();
    }
}
