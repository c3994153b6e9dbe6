using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled
{
    /// <summary>
    /// Defines the preset enabled feature that manages the enabled state for each non-custom preset.
    /// </summary>
    public interface IPresetEnabledFeature : IFeature, IHasFeaturePresets<IPresetEnabledFeaturePreset>
    {
        /// <summary>
        /// Gets the value indicating whether preset 4 is enabled in the preset rotation.
        /// </summary>
        IAdjustment<bool> IsPresetFourInRotation { get; }

        /// <summary>
        /// Gets the value indicating whether the custom preset (preset 1) is enabled in the preset rotation.
        /// </summary>
        IAdjustment<bool> IsCustomPresetInRotation { get; }
    }
}
