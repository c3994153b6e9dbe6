/*
 * Builds a volume control with a fixed range, passing null for the digital range, attenuation
 * limit and minimum gain maps so the base has no adjustable lower end. When the gain access is a
 * FixedRangeVolumeControlGainAccess, its table minimum index is made to follow the current maximum
 * gain. Its reference test gain, if present, also drives the base gain-change handler and replaces
 * Gain when the gain is serialized. ForceRefresh asks each per-preset maximum level calculation to
 * recompute.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class FixedRangeVolumeControlFeature : VolumeControlFeatureBase, IReferenceTestVolumeControlFeature, IAppliedMaximumLevelFeatureAccess
    {
        public FixedRangeVolumeControlFeature(
            IReadOnlyList<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IVolumeControlGainAccess volumeControlGainAccess,
            IPositionMap<int> reserveGainPositionMap,
            IPositionMap<int> stepSizePositionMap,
            IPositionMap<int> maximumGainPositionMap,
            IPositionMap<int> dynamicReserveGainPositionMap,
            IPositionMap<bool> isResetVolumeOnPresetChangeEnabledPositionMap,
            IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
            ParameterIdentifier volumeControlTableParameterIdentifier,
            ParameterIdentifier volumeControlTableSetParameterIdentifier,
            Logger logger,
            IEnumerable<IVolumeControlFeaturePreset> volumeControlFeaturePresets,
            System.Func<IVolumeControlFeature, IGainStepsCalculator> getGainStepsCalculator,
            IHearingAidConfiguration hearingAidConfiguration
        ) : base(
            maxLevelAccessPerPreset,
            adjustmentFactory,
            parameterValueProviderFactory,
            volumeControlGainAccess,
            reserveGainPositionMap,
            stepSizePositionMap,
            digitalVolumeControlRangePositionMap: null,
            attenuationLimitPositionMap: null,
            maximumGainPositionMap,
            minimumGainPositionMap: null,
            dynamicReserveGainPositionMap,
            isResetVolumeOnPresetChangeEnabledPositionMap,
            functionsLikeDigitalRotaryPositionMap: functionsLikeDigitalRotaryPositionMap,
            volumeControlTableParameterIdentifier,
            volumeControlTableSetParameterIdentifier,
            logger,
            allowsSevenVolumeControlGainPositions: false,
            volumeControlFeaturePresets,
            getGainStepsCalculator,
            hearingAidConfiguration
        )
        {
            // The cast yields null for any other gain access type, and then neither the table
            // minimum index rule nor a reference test gain is set up.
            var fixedRangeVolumeControlGainAccess = volumeControlGainAccess as FixedRangeVolumeControlGainAccess;

            // The current maximum gain can be absent, and the table minimum index can be null as
            // well; each null skips the rule.
            if (CurrentMaximumGain != null)
            {
                fixedRangeVolumeControlGainAccess?.VolumeControlTableMinIndex?.DependsOn(CurrentMaximumGain, MinimumGainDependsOnMaximumGainRule.Common);
            }

            if (fixedRangeVolumeControlGainAccess != null)
            {
                ReferenceTestGain = fixedRangeVolumeControlGainAccess.ReferenceTestGain;

                if (ReferenceTestGain != null)
                {
                    // Reference test gain changes are handled by the same base handler as ordinary
                    // gain changes, so both keep the feature state current.
                    ReferenceTestGain.PositionChanged += OnGainPositionChanged;
                }
            }
        }

        /// <summary>
        /// Uses a different reserve gain and attenuation limit helper from the adjustable
        /// attenuation variant.
        /// </summary>
        protected override IReserveGainAndAttenuationLimitHelper CreateReserveGainAndAttenuationHelper()
        {
            return new TuringReserveGainAndAttenuationLimitHelper(this);
        }

        /// <summary>
        /// When a reference test gain exists it is the value stored during serialization; otherwise
        /// the plain Gain is stored.
        /// </summary>
        protected override IAdjustment<int> GetGainAdjustmentForSerialization()
        {
            return ReferenceTestGain ?? Gain;
        }

        public override bool HasFixedVolumeControlRange => true;

        protected override int DefaultReserveGainWhenSomethingIsControllingVolume => 12;

        /// <summary>
        /// Null unless the gain access is a FixedRangeVolumeControlGainAccess that created a
        /// reference test gain.
        /// </summary>
        public IAdjustment<int> ReferenceTestGain { get; }

        /// <summary>
        /// Entries in the per-preset list may be null and are skipped; each remaining entry
        /// recomputes and writes its channel maximum applied levels.
        /// </summary>
        public void ForceRefresh()
        {
            foreach (var presetAccess in MaximumLevelAccessPerPreset)
            {
                presetAccess?.ForceRefresh();
            }
        }
    }
}
