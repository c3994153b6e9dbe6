/*
 * Mirrors an indicator's frequency position to the other side. It wraps a MirrorPositionRule that
 * takes the mirror suppressor and ignores changes when the affected adjustment is disabled.
 * Mirroring is skipped entirely when the other side's environment preset reports
 * ForceSkipSynchronization. Otherwise it runs when a preset movement is in progress on either
 * side, or when the other side is not setting its default indicator phrase for this preset index.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Environments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class IndicatorFrequencyMirrorRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IAdjustmentPositionDependencyRule<int, int> _baseRule;

        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;
        private readonly IIndicatorPhraseChanging _otherSideIndicatorPhraseChanging;
        private readonly IPresetMovementListener _otherSidePresetMovementListener;

        private readonly IPresetMovementListener _presetMovementListener;
        /// <summary>
        /// May be null; it is passed as given to SettingDefaultIndicatorPhrase.
        /// </summary>
        private readonly int? _presetIndex;

        public IndicatorFrequencyMirrorRule
        (
            IEnvironmentsFeaturePreset otherSideEnvironmentsFeaturePreset,
            IIndicatorPhraseChanging otherSideIndicatorPhraseChanging,
            IPresetMovementListener otherSidePresetMovementListener,
            IPresetMovementListener presetMovementListener,
            int? presetIndex,
            IMirrorChangesSuppressor mirrorChangesSuppressor
        )
        {
            _baseRule = new MirrorPositionRule<int>(mirrorChangesSuppressor)
                .IgnoreWhenAffectedAdjustmentDisabled();

            _otherSideEnvironmentsFeaturePreset = otherSideEnvironmentsFeaturePreset;
            _otherSideIndicatorPhraseChanging = otherSideIndicatorPhraseChanging;
            _otherSidePresetMovementListener = otherSidePresetMovementListener.ThrowIfNull(nameof(otherSidePresetMovementListener));
            _presetMovementListener = presetMovementListener.ThrowIfNull(nameof(presetMovementListener));
            _presetIndex = presetIndex;
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Other-side presets that do not implement IHasEnvironmentBinauralSyncStatus never
            // force a skip.
            if ((_otherSideEnvironmentsFeaturePreset as IHasEnvironmentBinauralSyncStatus)?.ForceSkipSynchronization == true)
                return;
                
            var presetMovementInProgress = _presetMovementListener.IsPresetMovementInProgress
                                           ||
                                           _otherSidePresetMovementListener.IsPresetMovementInProgress;
            
            // Cases: a movement in progress mirrors. A null phrase-changing object gives null,
            // which is not true, so it mirrors. A false result mirrors. Only a true result with no
            // movement skips.
            if(presetMovementInProgress || _otherSideIndicatorPhraseChanging?.SettingDefaultIndicatorPhrase(_presetIndex) != true) // update indicator only when not setting new default, since the other side will handle it
            {
                _baseRule.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
            }
        }
    }
}
