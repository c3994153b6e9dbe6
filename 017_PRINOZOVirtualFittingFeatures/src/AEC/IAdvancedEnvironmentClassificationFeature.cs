/*
 * Declares the adjustments an advanced environment classification feature exposes above its
 * presets: two noise adaptation switching speeds, one for wind and one for machine noise, and six
 * on/off adjustments for ear-to-ear sync and motion adaptation. Per-preset values come through
 * IHasFeaturePresets with the preset interface.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    /// <summary>
    ///     Advanced Environment Classifier Type Optimizations
    /// </summary>
    public interface IAdvancedEnvironmentClassificationFeature : IFeature, IHasFeaturePresets<IAdvancedEnvironmentClassificationFeaturePreset>
    {
        IAdjustment<NoiseAdaptationSwitchingSpeed> WindSwitchingSpeed { get; }
        IAdjustment<NoiseAdaptationSwitchingSpeed> MachineSwitchingSpeed { get; }

        IAdjustment<bool> IsWindEarToEarEnabled { get; }
        IAdjustment<bool> IsMachineEarToEarEnabled { get; }
        IAdjustment<bool> IsMusicEarToEarEnabled { get; }
        IAdjustment<bool> IsAdvancedEnvironmentClassificationEarToEarEnabled { get; }
        IAdjustment<bool> ImuMotionAdaptationEnabled { get; }
        IAdjustment<bool> IsMotionDetectionSyncEarToEarEnabled { get; }
    }
}
