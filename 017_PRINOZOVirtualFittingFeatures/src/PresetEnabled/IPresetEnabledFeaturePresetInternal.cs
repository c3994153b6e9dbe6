using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled
{
    /// <summary>
    /// Exposes functionality unavailable externally. 
    /// </summary>
    public interface IPresetEnabledFeaturePresetInternal : IPresetEnabledFeaturePreset
    {
        /// <summary>
        /// Gets a value indicating whether this feature is enabled.
        /// </summary>
        new IAdjustment<bool> IsPresetEnabled { get; }
    }
}
