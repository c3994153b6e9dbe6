/*
 * Keeps the ear-to-ear directionality adjustment on this side, and on the other side when one is
 * linked, in step with binaural speech-in-noise gain reduction. Apply checks every fitting preset
 * on both sides. If any preset has that reduction on, it forces ear-to-ear on and then disables
 * the adjustment so it stays locked on. If no preset has it on, the adjustment is enabled for free
 * choice. The other side's feature and adjustment are optional properties, so a one-sided setup
 * works with them left null.
 */
using System.Linq;

using PRINOZO.Common.Extensions.System;

using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DirectionalEarToEarDependsOnBinauralNoiseReductionEnabledRule
    {
        private readonly IAdjustment<bool> _isDirectionalityEarToEarEnabled;
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;
        private readonly IPresetConfiguration _presetConfiguration;

        /// <summary>
        /// Optional. When null, only this side's presets count, and the null-conditional chain in
        /// Apply treats any missing preset value as off.
        /// </summary>
        public IAdvancedEnvironmentClassificationFeature OtherSideAecFeature { get; set; }

        public IAdjustment<bool> OtherSideDirectionalityEarToEarAdjustment { get; set; }

        public DirectionalEarToEarDependsOnBinauralNoiseReductionEnabledRule(
            IAdjustment<bool> isDirectionalityEarToEarEnabled,
            IAdvancedEnvironmentClassificationFeature aecFeature,
            IPresetConfiguration presetConfiguration)
        {
            _isDirectionalityEarToEarEnabled = isDirectionalityEarToEarEnabled.ThrowIfNull(nameof(isDirectionalityEarToEarEnabled));
            _aecFeature = aecFeature.ThrowIfNull(nameof(aecFeature));
            _presetConfiguration = presetConfiguration.ThrowIfNull(nameof(presetConfiguration));
        }

        public void Apply(PositionChangedEventArgs<bool> positionChangeInfo)
        {
            // True if any fitting preset on either side has the reduction on. For example, presets
            // A and B with the reduction on only for B on the other side gives true.
            var isBinauralSpeechInNoiseGainReductionEnabled = _presetConfiguration.FittingPresets.Any(x => _aecFeature.FeaturePresets[x].IsBinauralSpeechInNoiseGainReductionEnabled.Position) ||
                                                              _presetConfiguration.FittingPresets.Any(x => OtherSideAecFeature?.FeaturePresets[x]?.IsBinauralSpeechInNoiseGainReductionEnabled?.Position == true);

            // While deserializing, stored positions are kept and only the Enabled lock below is
            // applied, so loading a fitting does not change what was saved.
            if (!positionChangeInfo.IsDeserializing)
            {
                if (isBinauralSpeechInNoiseGainReductionEnabled)
                {
                    TurnOnDirectionalityEarToEar();
                }
            }

            // This runs after the turn-on, so the position is already true when the adjustment is
            // locked. With the reduction off, the adjustment is enabled again but its position is
            // left as it was.
            UpdateDirectionalityEarToEarState(!isBinauralSpeechInNoiseGainReductionEnabled);
        }

        private void TurnOnDirectionalityEarToEar()
        {
            _isDirectionalityEarToEarEnabled.Enabled = true;
            _isDirectionalityEarToEarEnabled.Position = true;

            if (OtherSideDirectionalityEarToEarAdjustment != null)
            {
                OtherSideDirectionalityEarToEarAdjustment.Enabled = true;
                OtherSideDirectionalityEarToEarAdjustment.Position = true;
            }
        }

        private void UpdateDirectionalityEarToEarState(bool newState)
        {
            _isDirectionalityEarToEarEnabled.Enabled = newState;

            if (OtherSideDirectionalityEarToEarAdjustment != null)
            {
                OtherSideDirectionalityEarToEarAdjustment.Enabled = newState;
            }
        }
    }
}
