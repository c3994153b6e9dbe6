/*
 * Resets the volume control indicators to default enabled states, then lets each dependent volume
 * control rule refine its own indicator. After that it applies speech style and, under Scheme2, a
 * shared tone level and frequency. Only indicators present in the feature's Indicators dictionary
 * are touched. The enable step and the dependent rules both sit behind the user-control gate,
 * while the speech and Scheme2 steps run regardless of it.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule
    /// </summary>
    public class VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule {
        private readonly IIndicatorsFeature _indicatorsFeature;
        /// <summary>
        /// May be null; a null rule is treated as allowing the volume control indicators to be
        /// enabled.
        /// </summary>
        private readonly EnableUserControlIndicatorsRule _enableUserControlIndicatorsRule;
        /// <summary>
        /// These run after the defaults below, so whatever each rule sets on its indicator replaces
        /// the default just applied.
        /// </summary>
        private readonly IEnumerable<IVolumeControlIndicatorDependsOnVolumeControlFeatureRule>
            _vcIndicatorDependsOnVcFeatureRules;
        /// <summary>
        /// When true, VCIncrease and VCDecrease are enabled even outside Scheme2. VCProgrammed's
        /// Enabled adjustment is then set directly, and HasSpeechStyle is queried with this flag.
        /// </summary>
        private readonly bool _isPiccolo;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule"/>
        /// class.
        /// </summary>
        /// <param name="indicatorsFeature">indicatorsFeature.</param>
        /// <param name="enableUserControlIndicatorsRule">indicateUserControlRule.</param>
        /// <param name="vcIndicatorDependsOnVcFeatureRules">vcIndicatorDependsOnVcFeatureRules</param>
        public VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule(
            IIndicatorsFeature indicatorsFeature,
            EnableUserControlIndicatorsRule enableUserControlIndicatorsRule,
            IEnumerable<IVolumeControlIndicatorDependsOnVolumeControlFeatureRule> vcIndicatorDependsOnVcFeatureRules,
            bool isPiccolo = false
            ) {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _enableUserControlIndicatorsRule = enableUserControlIndicatorsRule;
            _vcIndicatorDependsOnVcFeatureRules
                = vcIndicatorDependsOnVcFeatureRules.ThrowIfNull(nameof(vcIndicatorDependsOnVcFeatureRules));
            _isPiccolo = isPiccolo;
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="isDeserializing">
        /// Indicates if the calling operation is
        /// deserializing
        /// </param>
        public void Apply(bool isDeserializing) {
            if (isDeserializing) {
                return;
            }

            // A null scheme adjustment makes the lifted comparison false, so a missing scheme
            // counts as not Scheme2.
            var isScheme2 = _indicatorsFeature.VolumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2;

            if (_enableUserControlIndicatorsRule?.CanEnableVolumeControlIndicators() ?? true) {
                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCMax, out var vcMax)) {
                    vcMax.SetEnabledAdjustmentPositionAndState(true, false);
                }

                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCProgrammed, out var vcProg)) {
                    if (_isPiccolo) {
                        // Sets the adjustment's Enabled flag to true and its Position to false
                        // directly, instead of going through SetEnabledAdjustmentPositionAndState.
                        vcProg.Enabled.Enabled = true;
                        vcProg.Enabled.Position = false;
                    }
                    else {
                        vcProg.SetEnabledAdjustmentPositionAndState(true, false);
                    }
                }

                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCIncrease, out var vcInc)) {
                    vcInc.SetEnabledAdjustmentPositionAndState(isScheme2 || _isPiccolo, false);
                }

                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCDecrease, out var vcDec)) {
                    vcDec.SetEnabledAdjustmentPositionAndState(isScheme2 || _isPiccolo, false);
                }

                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCSteps, out var vcSteps)) {
                    // Without _isPiccolo, VCSteps and the increase/decrease pair are
                    // complementary. Scheme2 enables increase and decrease and disables steps; any
                    // other scheme does the reverse.
                    vcSteps.SetEnabledAdjustmentPositionAndState(!isScheme2, false);
                }

                if (_indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.VCMin, out var vcMin)) {
                    vcMin.SetEnabledAdjustmentPositionAndState(true, false);
                }

                foreach (var rule in _vcIndicatorDependsOnVcFeatureRules) {
                    rule.Apply(isDeserializing);
                }
            }

            if (_indicatorsFeature.SpeechLanguageAdjustment.Position != IndicatorSpeechLanguage.None) {
                // put the volume control indicators that actually CAN be a speech style into speech style
                foreach (var volumeIndicator in _indicatorsFeature
                    .Indicators
                    .Where(x => x.Key.IsVolumeControlIndicator)
                    .Where(x => x.Key.HasSpeechStyle(_isPiccolo))
                    .Select(x => x.Value)) {
                    volumeIndicator.IndicatorStyle.TrySetPosition(IndicatorStyle.Speech);
                }
            }

            if (isScheme2) {
                // Filled from the first volume control indicator enumerated and then reused, since
                // ?? calls GetDefaultLevels only while the value is null. For example, if that
                // first indicator's default ToneLevel is 5, every volume control indicator gets
                // Level 5 and Frequency 1000.
                int? firstVolumeControlLevel = null;
                foreach (var indicator in _indicatorsFeature
                    .Indicators
                    .Where(x => x.Key.IsVolumeControlIndicator)
                    .Select(x => x.Value)) {
                    firstVolumeControlLevel
                        = firstVolumeControlLevel
                        ?? _indicatorsFeature.GetDefaultLevels(indicator).ToneLevel;
                    indicator.Level.Position = firstVolumeControlLevel.Value;
                    indicator.Frequency.Position = 1000;
                }
            }
        }
    }
}
