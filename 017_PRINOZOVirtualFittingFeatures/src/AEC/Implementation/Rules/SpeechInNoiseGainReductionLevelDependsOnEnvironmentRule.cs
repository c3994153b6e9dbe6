/*
 * Reacts to environment changes by deciding whether the speech in noise gain reduction adjustment
 * is enabled and, for live changes, which level it takes. Environments listed in
 * DoesEnvironmentDisableAdjustment, or streaming while the other ear is in telecoil, disable it
 * and zero it. A custom device with MNR in ReceiveStreamingFromAcoustic disables both ears without
 * moving positions. Any other environment enables it and, unless deserializing or either ear is in
 * test mode, sets 3 for Crowd or Restaurant or copies the level from the star normal AEC preset.
 * Apply is the dependency entry point, while UpdateEnabledState re-runs the same logic without
 * writing a position.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    /// <summary>
    ///     SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule
    /// </summary>
    /// <seealso cref="IAdjustmentPositionDependencyRule{TPositionType,Boolean}" />
    public class SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule :
        IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Source of the level copied on environment change: the SpeechInNoiseGainReductionLevel of
        /// the preset at the star normal index.
        /// </summary>
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;

        /// <summary>
        /// Turns on the branch that disables both ears for ReceiveStreamingFromAcoustic and the
        /// matching re-enable in UpdateOtherSideIfNeeded.
        /// </summary>
        private readonly bool _isCustomDeviceWithMnr;

        /// <summary>
        /// Lets deserialized changes through while a preset movement is in progress; otherwise they
        /// are ignored.
        /// </summary>
        private readonly IPresetMovementListenerPreset _presetMovementListenerPreset;

        /// <summary>
        /// Queried on every Update to tell whether this ear is in test mode.
        /// </summary>
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Settable after construction; when null, the other-ear telecoil check in Update is simply
        /// false.
        /// </summary>
        public IEnvironmentsFeaturePreset OtherSideEnvironmentsFeaturePreset { get; set; }

        /// <summary>
        /// Other ear's adjustment, toggled only on custom MNR devices; null skips those steps.
        /// </summary>
        public IAdjustment<int> OtherSideSpeechInNoiseAdjustment { get; set; }

        /// <summary>
        /// Other ear's test-mode source; null is treated as not in test mode.
        /// </summary>
        public IFittingConfigurationFeature OtherSideFittingConfigurationFeature { get; set; }

        /// <summary>
        /// Static so callers can test an environment without a rule instance; the environments
        /// listed here always take the disabling branch of Update.
        /// </summary>
        public static bool DoesEnvironmentDisableAdjustment(EnvironmentName environmentName) => environmentName == EnvironmentName.Music
                || environmentName.IsTelecoilEnvironment
                || environmentName.IsDisabledEnvironment
                || environmentName == EnvironmentName.Mute
                || environmentName.IsReceiveStreamingFromNonAcoustic
                || environmentName == EnvironmentName.Streaming;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule" /> class.
        /// </summary>
        /// <param name="environmentsFeature">The environments feature.</param>
        /// <param name="aecFeature">The environment classification program.</param>
        /// <param name="presetMovementListenerPreset"></param>
        /// <param name="fittingConfigurationFeature"></param>
        public SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule(IEnvironmentsFeature environmentsFeature,
            IAdvancedEnvironmentClassificationFeature aecFeature,
            IPresetMovementListenerPreset presetMovementListenerPreset,
            IFittingConfigurationFeature fittingConfigurationFeature,
            bool isCustomDeviceWithMnr = false)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _aecFeature = aecFeature.ThrowIfNull(nameof(aecFeature));
            // Defaults to false, so the MNR-specific branch is off unless the caller asks for it.
            _isCustomDeviceWithMnr = isCustomDeviceWithMnr;
            _presetMovementListenerPreset = presetMovementListenerPreset.ThrowIfNull(nameof(presetMovementListenerPreset));
            _fittingConfigurationFeature = fittingConfigurationFeature;
        }

        /// <summary>
        /// Updates the enabled state of the speech in noise adjustment.
        /// This is used when this rule is not attached to the environment adjustment but still needs to re-evaluated if the environment is disabled.
        /// </summary>
        /// <remarks>
        ///     Note that this will NOT set the speech in noise reduction position.
        /// </remarks>
        /// <param name="environmentAdjustment">The environment adjustment.</param>
        /// <param name="speechInNoiseAdjustment">The speech in noise adjustment.</param>
        public void UpdateEnabledState(IReadOnlyAdjustment<EnvironmentName> environmentAdjustment,
            IAdjustment<int> speechInNoiseAdjustment)
        {
            // The current environment is used as both old and new position, since no real change
            // happened.
            var environment = environmentAdjustment.Position;

            // IsDeserializing is false and updatePosition is false, so only Enabled can change;
            // positions are kept, and an early return still happens if the other ear is in test
            // mode.
            Update(environment, new PositionChangedEventArgs<EnvironmentName>(environment, environment, false), speechInNoiseAdjustment, false);
        }

        /// <summary>
        /// <see cref="IAdjustmentPositionDependencyRule{EnvironmentName, Int32}"/>
        /// </summary>
        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment,
            PositionChangedEventArgs<EnvironmentName> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            var affectedAdjustmentSpeechInNoise = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            var environment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment)).Position;

            // Forwards the real change info with updatePosition left at true, so live changes may
            // move the level.
            Update(environment, positionChangeInfo, affectedAdjustmentSpeechInNoise);
        }

        private void Update(EnvironmentName environment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> speechInNoise, bool updatePosition = true)
        {
            // Missing change info counts as a live change.
            var isDeserializing = positionChangeInfo?.IsDeserializing ?? false;

            var isThisInTestMode = IsThisSideInTestMode();
            // The other ear's test mode only counts when this ear is not in test mode; if this ear
            // is, the run continues but skips the position step later.
            var isOtherInTestMode = !isThisInTestMode && OtherSideFittingConfigurationFeature?.IsInTestMode() == true;

            // Deserialized values outside a preset movement, or an other ear in test mode, leave
            // the adjustment completely untouched, including its enabled state.
            if ((!IsPresetMovementInProgress() && isDeserializing) || isOtherInTestMode)
            {
                return;
            }

            // Example: this ear receives streaming, which is not itself in the list, but the other
            // ear sits in a telecoil environment, so this branch still disables the adjustment.
            if (DoesEnvironmentDisableAdjustment(environment) || (OtherSideEnvironmentsFeaturePreset?.Environment.Position.IsTelecoilEnvironment == true
                                                                  && environment.IsReceiveStreaming))
            {
                // Deserialized values are kept, but the adjustment is still disabled.
                if (updatePosition && !isDeserializing)
                {
                    speechInNoise.SetPositionEvenIfDisabled(0);
                }
                speechInNoise.Enabled = false;
            }
            else if (_isCustomDeviceWithMnr && environment == EnvironmentName.ReceiveStreamingFromAcoustic)
            {
                // Positions are not changed here, so they are still in place when
                // UpdateOtherSideIfNeeded re-enables the other ear.
                speechInNoise.Enabled = false;
                if (OtherSideSpeechInNoiseAdjustment != null)
                {
                    OtherSideSpeechInNoiseAdjustment.Enabled = false;
                }
            }
            else
            {
                // Enabled is set before any position write, and even when no position is written.
                speechInNoise.Enabled = true;

                // when environment change set to level determined by the Manufactors selection of SNR Adapatation Rate (low, medium, or high)
                // for Divirgence, this shall apply to Strategy-1 setting (not Strategy-0)
                if (updatePosition && !isDeserializing && !isThisInTestMode
                    && !(OtherSideFittingConfigurationFeature?.IsInTestMode() ?? false))
                {
                    // Fixed level used for Crowd and Restaurant instead of the preset value.
                    const int defaultSpeechInNoiseGainPosition = 3;

                    // Example: Crowd gives 3; any other environment reads the level from the AEC
                    // preset at the star normal preset index.
                    var expectSpeechInNoiseGainReductionPosition = environment.Equals(EnvironmentName.Crowd)
                                                                   || environment.Equals(EnvironmentName.Restaurant)
                        ? defaultSpeechInNoiseGainPosition
                        : _aecFeature.FeaturePresets[_environmentsFeature.GetStarNormalPresetIndex()]
                            .SpeechInNoiseGainReductionLevel.Position;

                    // If the expected level is not in this adjustment's position map, the highest
                    // enabled position is used instead; e.g. 3 falls back to the map's maximum
                    // when 3 is absent.
                    speechInNoise.Position = speechInNoise.PositionMap.ContainsPosition(expectSpeechInNoiseGainReductionPosition)
                        ? expectSpeechInNoiseGainReductionPosition
                        : speechInNoise.PositionMap.FindMaxEnabledPosition();

                    // Passes the expected level, not the clamped one, so the other ear applies its
                    // own map check.
                    UpdateOtherSideIfNeeded(positionChangeInfo, expectSpeechInNoiseGainReductionPosition);
                }
            }
        }

        /// <summary>
        /// Undoes the two-ear disable of the MNR branch: only on custom MNR devices, and only when
        /// the environment is leaving ReceiveStreamingFromAcoustic, the other ear is re-enabled and
        /// given the expected level or its own highest enabled position.
        /// </summary>
        private void UpdateOtherSideIfNeeded(PositionChangedEventArgs<EnvironmentName> positionChangeInfo, int expectedPosition)
        {
            if (_isCustomDeviceWithMnr)
            {
                if (positionChangeInfo?.OldPosition == EnvironmentName.ReceiveStreamingFromAcoustic
                    && OtherSideSpeechInNoiseAdjustment != null)
                {
                    OtherSideSpeechInNoiseAdjustment.Enabled = true;
                    OtherSideSpeechInNoiseAdjustment.Position = OtherSideSpeechInNoiseAdjustment.PositionMap.ContainsPosition(expectedPosition)
                        ? expectedPosition
                        : OtherSideSpeechInNoiseAdjustment.PositionMap.FindMaxEnabledPosition();
                }
            }
        }

        private bool IsThisSideInTestMode() => _fittingConfigurationFeature.IsInTestMode();

        private bool IsPresetMovementInProgress() => _presetMovementListenerPreset.IsPresetMovementInProgress;
    }
}
