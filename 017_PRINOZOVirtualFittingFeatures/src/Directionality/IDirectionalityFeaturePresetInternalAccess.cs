/*
 * Extends the preset contract for implementation-side callers with in-progress flags for immersion
 * and mode changes, Dnn spatial-awareness eligibility checks, and default Dnn positions.
 */
namespace PRINOZO.VirtualFitting.Features.Directionality
{
    public interface IDirectionalityFeaturePresetInternalAccess : IDirectionalityFeaturePreset
    {
        bool IsImmersionDirectionalityEnabledChanging { get; }
        bool IsDirectionalityModeChanging { get; }
        bool IsEligibleForDnnSa { get; }
        bool IsEligibleForDnnSaIgnoringFrequencyTranslation { get; }
        bool GetDefaultDnnBasedDirectionalityPosition();
        bool GetDefaultDnnBasedSpatialAwarenessPosition(bool ignoreFrequencyTranslation = false);
    }
}
