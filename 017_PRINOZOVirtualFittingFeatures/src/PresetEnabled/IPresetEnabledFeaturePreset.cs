using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled
{
    /// <summary>
    /// Defines the preset enabled feature preset that manages the enabled state for presets besides the custom program.
    /// </summary>
    public interface IPresetEnabledFeaturePreset : IFeaturePreset
    {
        /// <summary>
        /// Gets a value indicating whether this feature is enabled.
        /// </summary>
        IReadOnlyAdjustment<bool> IsPresetEnabled { get; }
    }
}
