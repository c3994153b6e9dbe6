/*
 * Builds a volume control whose minimum gain comes from an attenuation limit, by passing every map
 * except the digital range to the shared base and then linking the adjustments with dependency
 * rules. The current minimum gain follows the gain position and the attenuation limit, and the
 * enabled gain positions follow that minimum gain. The attenuation limit is derived from the gain
 * only while loading stored data. Reserve gain and attenuation limit handling goes to a helper
 * that receives this instance.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    /// <summary>
    /// Allows no seven-position gain layout and has no digital volume control range, because both
    /// are fixed in the base call below.
    /// </summary>
    public class AdjustableAttenuationVolumeControlFeature : VolumeControlFeatureBase
    {
        public AdjustableAttenuationVolumeControlFeature(
            IReadOnlyList<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IVolumeControlGainAccess volumeControlGainAccess,
            IPositionMap<int> reserveGainPositionMap,
            IPositionMap<int> stepSizePositionMap,
            IPositionMap<int> attenuationLimitPositionMap,
            IPositionMap<int> maximumGainPositionMap,
            IPositionMap<int> minimumGainPositionMap,
            IPositionMap<int> dynamicReserveGainPositionMap,
            IPositionMap<bool> isResetVolumeOnPresetChangeEnabledPositionMap,
            IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
            ParameterIdentifier volumeControlTableParameterIdentifier,
            ParameterIdentifier volumeControlTableSetParameterIdentifier,
            Logger logger,
            IEnumerable<IVolumeControlFeaturePreset> volumeControlFeaturePresets,
            Func<IVolumeControlFeature, IGainStepsCalculator> getGainStepsCalculator,
            IHearingAidConfiguration hearingAidConfiguration
            )
            : base(
                maxLevelAccessPerPreset,
                adjustmentFactory,
                parameterValueProviderFactory,
                volumeControlGainAccess,
                reserveGainPositionMap,
                stepSizePositionMap,
                digitalVolumeControlRangePositionMap: null,
                attenuationLimitPositionMap,
                maximumGainPositionMap,
                minimumGainPositionMap,
                dynamicReserveGainPositionMap,
                isResetVolumeOnPresetChangeEnabledPositionMap,
                functionsLikeDigitalRotaryPositionMap,
                volumeControlTableParameterIdentifier,
                volumeControlTableSetParameterIdentifier,
                logger,
                allowsSevenVolumeControlGainPositions: false,
                volumeControlFeaturePresets,
                getGainStepsCalculator,
                hearingAidConfiguration
                )
        {
            // These checks run after the base constructor has already received the maps, so a null
            // map fails here only if the base accepted it.
            reserveGainPositionMap.ThrowIfNull(nameof(reserveGainPositionMap));
            stepSizePositionMap.ThrowIfNull(nameof(stepSizePositionMap));
            attenuationLimitPositionMap.ThrowIfNull(nameof(attenuationLimitPositionMap));
            maximumGainPositionMap.ThrowIfNull(nameof(maximumGainPositionMap));
            minimumGainPositionMap.ThrowIfNull(nameof(minimumGainPositionMap));

            // Each of these two rules is given the other input, so a change to either the gain or
            // the attenuation limit recomputes the minimum gain from both; neither runs while
            // deserializing, so loaded values are not overwritten.
            CurrentMinimumGain.DependsOn(Gain, new MinimumGainDependsOnGainPositionAndAttenuationLimitRule(AttenuationLimit).IgnoreWhenDeserializing());
            CurrentMinimumGain.DependsOn(AttenuationLimit, new MinimumGainDependsOnGainPositionAndAttenuationLimitRule(Gain).IgnoreWhenDeserializing());
            // Enabled gain positions are limited by the current minimum gain, and the rule also
            // reads the current maximum gain to bound the upper end.
            Gain.DependsOn(CurrentMinimumGain, new EnabledGainPositionsDependOnMinimumGainRule(CurrentMaximumGain));
            // Order below is important. When the user selects an attenuation limit within a cascade we want to update the
            // minimum gain from selection criteria rather than update the attenuation limit from a new minimum gain.
            AttenuationLimit.DependsOn(Gain, new InitialAttenuationLimitDependsOnGainPositionRule(CurrentMinimumGain).IgnoreWhenNotDeserializing());
        }

        /// <summary>
        /// Returns 8 for this variant; the fixed range variant returns 12 for the same property.
        /// </summary>
        protected override int DefaultReserveGainWhenSomethingIsControllingVolume => 8;

        /// <summary>
        /// The base calls this to get its reserve gain and attenuation limit helper; this variant
        /// uses the standard helper rather than the one used by the fixed range feature.
        /// </summary>
        protected override IReserveGainAndAttenuationLimitHelper CreateReserveGainAndAttenuationHelper()
        {
            return new ReserveGainAndAttenuationLimitHelper(this);
        }
    }
}
