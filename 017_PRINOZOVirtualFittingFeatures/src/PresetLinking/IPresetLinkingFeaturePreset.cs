using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PresetLinking
{
    /// <summary>
    /// Defines preset linking settings for a preset.
    /// </summary>
    public interface IPresetLinkingFeaturePreset : IFeaturePreset
    {
        /// <summary>
        /// Gets a value indicating whether this feature is linked.
        /// </summary>
        IAdjustment<bool> IsPresetLinked { get; }
    }
}
