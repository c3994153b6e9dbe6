namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// A feature that has feature presets.
    /// </summary>
    public interface IHasFeaturePresets<out TFeaturePreset>
        where TFeaturePreset : IFeaturePreset
    {
        /// <summary>
        /// Covariant, so a feature with derived presets can be used where base presets are
        /// expected.
        /// </summary>
        IFeaturePresetCollection<TFeaturePreset> FeaturePresets { get; }
    }
}
