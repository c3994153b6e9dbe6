/*
 * Implements a volume control feature whose gain window can vary, by wiring dependency rules
 * between reserve gain, step size, digital volume control range, gain positions and the current
 * minimum and maximum gain. Its constructor hands the base three null position maps and passes the
 * rest through. It then registers rules, some of which apply only to live changes and others only
 * while deserializing, so that a restored feature is rebuilt from its stored values instead of
 * recomputed. Digital rotary-like devices get a larger default reserve gain.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class VariableRangeVolumeControlFeature : VolumeControlFeatureBase
    {
        private const int DefaultReserveGainForDigitalRotaryDevices = 8;
        private const int DefaultReserveGainForMostDevices = 4;

        /// <summary>
        /// Picks the default by ShouldFollowDigitalRotaryRules: true yields 8, false yields 4.
        /// </summary>
        protected override int DefaultReserveGainWhenSomethingIsControllingVolume
        {
            get { return ShouldFollowDigitalRotaryRules ? DefaultReserveGainForDigitalRotaryDevices : DefaultReserveGainForMostDevices; }
        }

        public VariableRangeVolumeControlFeature(
            IReadOnlyList<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IVolumeControlGainAccess volumeControlGainAccess,
            IPositionMap<int> reserveGainPositionMap,
            IPositionMap<int> stepSizePositionMap,
            IPositionMap<int> digitalVolumeControlRangePositionMap,
            IPositionMap<int> maximumGainPositionMap,
            IPositionMap<int> minimumGainPositionMap,
            IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
            ParameterIdentifier volumeControlTableParameterIdentifier,
            ParameterIdentifier volumeControlTableSetParameterIdentifier,
            Logger logger,
            bool allowsSevenVolumeControlGainPositions,
            IEnumerable<IVolumeControlFeaturePreset> volumeControlFeaturePresets,
            Func<IVolumeControlFeature, IGainStepsCalculator> getGainStepsCalculator,
            IHearingAidConfiguration hearingAidConfiguration)
            : base(
                maxLevelAccessPerPreset,
                adjustmentFactory,
                parameterValueProviderFactory,
                volumeControlGainAccess,
                reserveGainPositionMap,
                stepSizePositionMap,
                digitalVolumeControlRangePositionMap,
                null,
                maximumGainPositionMap,
                minimumGainPositionMap,
                null,
                null,
                functionsLikeDigitalRotaryPositionMap,
                volumeControlTableParameterIdentifier,
                volumeControlTableSetParameterIdentifier,
                logger,
                allowsSevenVolumeControlGainPositions,
                volumeControlFeaturePresets,
                getGainStepsCalculator,
                hearingAidConfiguration)
        {
            // These maps are checked after the base constructor has already received them, because
            // the range and gain limit rules below read the properties built from them.
            digitalVolumeControlRangePositionMap.ThrowIfNull(nameof(digitalVolumeControlRangePositionMap));
            minimumGainPositionMap.ThrowIfNull(nameof(minimumGainPositionMap));
            maximumGainPositionMap.ThrowIfNull(nameof(maximumGainPositionMap));

            // Reserve gain is optional; without its map, the range does not follow reserve gain
            // and step size is not rederived from the range on load.
            if (reserveGainPositionMap != null)
            {
                // On live edits, a reserve gain change recomputes the range, with StepSize given
                // to the rule; this is skipped on deserialization so the stored range is kept.
                DigitalVolumeControlRange.DependsOn(ReserveGain,
                    new DigitalVolumeControlRangeDependsOnReserveGainRule(StepSize).IgnoreWhenDeserializing());

                // The reverse direction runs only while deserializing, deriving the initial step
                // size from the restored range.
                StepSize.DependsOn(DigitalVolumeControlRange,
                    new InitialStepSizeDependsOnDigitalVolumeControlRangeRule().IgnoreWhenNotDeserializing());
            }

            // Each rule receives the opposite limit, so enabling gain positions considers the
            // whole minimum-to-maximum window whichever limit changed.
            Gain.DependsOn(CurrentMinimumGain, new EnabledGainPositionsDependOnMinimumGainRule(CurrentMaximumGain));
            Gain.DependsOn(CurrentMaximumGain, new EnabledGainPositionsDependOnMaximumGainRule(CurrentMinimumGain));

            // CurrentMaximumGain can depend on Gain or DigitalVolumeControlRange, but never both. When deserializing, the feature should be constrained based on whichever dependency was recorded.
            CurrentMaximumGain.DependsOn(Gain, new MaximumGainDependsOnGainPositionRule(() => DigitalVolumeControlRange.Position, allowsSevenVolumeControlGainPositions).IgnoreWhenDeserializing());
            // Live changes to the range also move the maximum; the rule reads Gain and the
            // seven-position flag.
            CurrentMaximumGain.DependsOn(DigitalVolumeControlRange, new MaximumGainDependsOnDigitalVolumeControlRangeRule(Gain, allowsSevenVolumeControlGainPositions).IgnoreWhenDeserializing());

            // CurrentMinimumGain can depend on Gain or DigitalVolumeControlRange, but never both. When deserializing, the feature should be constrained based on whichever dependency was recorded.
            CurrentMinimumGain.DependsOn(Gain, new MinimumGainDependsOnGainPositionRule(() => DigitalVolumeControlRange.Position, allowsSevenVolumeControlGainPositions).IgnoreWhenDeserializing());
            // Mirrors the maximum gain rules for the minimum limit.
            CurrentMinimumGain.DependsOn(DigitalVolumeControlRange, new MinimumGainDependsOnDigitalVolumeControlRangeRule(Gain, allowsSevenVolumeControlGainPositions).IgnoreWhenDeserializing());

            // Only while deserializing, the range is rebuilt from the restored maximum, minimum
            // and gain, since the range-driven limit rules above are skipped then.
            DigitalVolumeControlRange.DependsOn(CurrentMaximumGain, new InitialDigitalVolumeControlRangeDependsOnGainContstraintsRule(CurrentMinimumGain, allowsSevenVolumeControlGainPositions, Gain)
                .IgnoreWhenNotDeserializing());
        }

        /// <summary>
        /// The helper is given this feature instance, so it works from the feature's current values
        /// rather than from a copy.
        /// </summary>
        protected override IReserveGainAndAttenuationLimitHelper CreateReserveGainAndAttenuationHelper()
        {
            return new GaltetoReserveGainAndAttenuationLimitHelper(this);
        }
    }
}
